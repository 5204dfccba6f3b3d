/*
 * Each accessor returns the entry of ndt at its own index when that entry is not null. Otherwise
 * it returns what ndu gives for that same index and two further numbers. The twenty-eight indices
 * run consecutively from 4641 to 4668. Each call's second argument equals the previous call's
 * second plus third, so the numbers form one unbroken chain.
 */
namespace asu
{
	internal partial class cfx
	{
		/// <summary>
		/// Trace: a non-null ndt[4641] is returned as is; only if it is null is ndu(4641, 2611526,
		/// 60) called. The next accessor then starts its second argument at 2611526 + 60 = 2611586.
		/// </summary>
		public static string asg()
		{
			return ndt[4641] ?? ndu(4641, 2611526, 60);
		}

		public static string asH()
		{
			return ndt[4642] ?? ndu(4642, 2611586, 48);
		}

		public static string ash()
		{
			return ndt[4643] ?? ndu(4643, 2611634, 33);
		}

		public static string asI()
		{
			return ndt[4644] ?? ndu(4644, 2611667, 24);
		}

		public static string asi()
		{
			return ndt[4645] ?? ndu(4645, 2611691, 54);
		}

		public static string asJ()
		{
			return ndt[4646] ?? ndu(4646, 2611745, 45);
		}

		public static string asj()
		{
			return ndt[4647] ?? ndu(4647, 2611790, 45);
		}

		public static string asK()
		{
			return ndt[4648] ?? ndu(4648, 2611835, 18);
		}

		public static string ask()
		{
			return ndt[4649] ?? ndu(4649, 2611853, 39);
		}

		public static string asL()
		{
			return ndt[4650] ?? ndu(4650, 2611892, 9);
		}

		public static string asl()
		{
			return ndt[4651] ?? ndu(4651, 2611901, 21);
		}

		public static string asM()
		{
			return ndt[4652] ?? ndu(4652, 2611922, 16);
		}

		public static string asm()
		{
			return ndt[4653] ?? ndu(4653, 2611938, 16);
		}

		public static string asN()
		{
			return ndt[4654] ?? ndu(4654, 2611954, 10);
		}

		public static string asn()
		{
			return ndt[4655] ?? ndu(4655, 2611964, 24);
		}

		public static string asO()
		{
			return ndt[4656] ?? ndu(4656, 2611988, 15);
		}

		public static string aso()
		{
			return ndt[4657] ?? ndu(4657, 2612003, 12);
		}

		public static string asP()
		{
			return ndt[4658] ?? ndu(4658, 2612015, 9);
		}

		/// <summary>
		/// asp through asR all pass 27 as the third argument, so their second arguments step by 27:
		/// 2612024, 2612051, 2612078, 2612105.
		/// </summary>
		public static string asp()
		{
			return ndt[4659] ?? ndu(4659, 2612024, 27);
		}

		public static string asQ()
		{
			return ndt[4660] ?? ndu(4660, 2612051, 27);
		}

		public static string asq()
		{
			return ndt[4661] ?? ndu(4661, 2612078, 27);
		}

		public static string asR()
		{
			return ndt[4662] ?? ndu(4662, 2612105, 27);
		}

		public static string asr()
		{
			return ndt[4663] ?? ndu(4663, 2612132, 31);
		}

		public static string asS()
		{
			return ndt[4664] ?? ndu(4664, 2612163, 25);
		}

		public static string ass()
		{
			return ndt[4665] ?? ndu(4665, 2612188, 14);
		}

		public static string asT()
		{
			return ndt[4666] ?? ndu(4666, 2612202, 19);
		}

		public static string ast()
		{
			return ndt[4667] ?? ndu(4667, 2612221, 21);
		}

		/// <summary>
		/// Last accessor of the run: 2612242 is 2612221 + 21 from ast, and adding its own 20 ends
		/// the chain at 2612262.
		/// </summary>
		public static string asU()
		{
			return ndt[4668] ?? ndu(4668, 2612242, 20);
		}
	}
}
