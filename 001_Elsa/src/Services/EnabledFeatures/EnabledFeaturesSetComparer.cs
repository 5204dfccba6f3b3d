/*
 * Compares feature arrays as sets, so two arrays that hold the same features in a different order
 * count as equal and hash alike.
 */
using Elsa.Models;
using System.Collections.Generic;

namespace Elsa.Services.EnabledFeatures
{
    public sealed class EnabledFeaturesSetComparer : IEqualityComparer<Feature[]>
    {
        public static readonly EnabledFeaturesSetComparer Instance = new EnabledFeaturesSetComparer();

        public bool Equals(Feature[] left, Feature[] right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (left == null || right == null)
            {
                return false;
            }

            // A cheap length check rejects most unequal pairs before a hash set is built.
            if (left.Length !=right.Length)
            {
                return false;
            }

            var leftSet= new HashSet<Feature>(left);
            return leftSet.SetEquals(right);
        }

        public int GetHashCode(Feature[] features)
        {
            int hash = 0;
            foreach (var feature in features)
            {
                // XOR does not depend on order, so [A, B] and [B, A] both hash to A ^ B.
                hash ^= feature.GetHashCode();
            }
            return hash;
        }
    }
}
