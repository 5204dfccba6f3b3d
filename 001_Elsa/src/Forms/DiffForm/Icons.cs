using System;
using System.Collections.Generic;
using System.Diagnostics;
using static asu.I;
using Application = System.Windows.Application;
using ArgumentException = System.ArgumentException;
using ResourceDictionary = System.Windows.ResourceDictionary;
namespace Elsa.Forms.DiffForm
{
    public class Icons : ResourceDictionary
    {
        private bool _contentLoaded;

        public Icons()
        {
            InitializeComponent();
        }

        private static readonly Lazy<Icons> LazyInstance = new Lazy<Icons>(() => new Icons());

        public static System.Windows.Media.ImageSource Close
        {
            get { return GetIcon(a("030c3f291f192c1b")); }
        }

        public static System.Windows.Media.ImageSource Close18
        {
            get { return Close; }
        }

        private static System.Windows.Media.ImageSource GetIcon(string iconKey)
        {
            // Icon resource lookup
            object resource;
            try
            {
                resource = LazyInstance.Value[iconKey];
            }
            catch (KeyNotFoundException catchedEx)
            {
                throw new ArgumentException(a("4344273e01270e583f38072a0f7730") + iconKey + a("36690c6c70015c183f43032d1c70520d3d5e16270b7f5647265f071b01760d4417ffba34e6a268a4bc38facf3bfba27c1582ff2dafc0fbdebb77a9bf683796cd07c9ac7e495b50fbd501c3636f697a594c1b26e447c63227443e7919ae3dd7d7466258917aee5596c626f6c207558602a1ce18c29cbd33283a1003d4ab50b9f41311e660d3ec2d40dade7466d2121118320a63c33f6191c199b522b180b7b01d8136b04cf6c4798cf0b295d2f0020b640e753d2d5b3e0c473866c2834231710c3236fb873ab9cbb2ac0a32361caea3202f506636811e1f1ba20228547f9bcf333b6a17371c31"),
                    catchedEx);
            }

            if (resource is System.Windows.Media.ImageSource imageSource) return imageSource;

            throw new InvalidOperationException(a("4344273e01270e583f38072a0f7730") + iconKey + a("3365062b4a3f0b454f371a222f7066014d3f491b3159541272172d160347"));
        }

        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        
        public void InitializeComponent()
        {
            if (_contentLoaded) return;

            _contentLoaded = true;
            var resourceLocater = new Uri(a("0b2b3b3b1b2b1d09072c201405"), UriKind.Relative);
            // Application.LoadComponent(Object component, Uri resourceLocator)
            Application.LoadComponent(this, resourceLocater);
        }
    }
}
