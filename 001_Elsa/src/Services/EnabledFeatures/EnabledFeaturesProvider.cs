/*
 * Keeps the latest array of enabled features in a behavior subject that starts empty. Set pushes a
 * new array, Current reads the latest one, and Changes gives each new subscriber that latest value
 * and then later ones.
 */
using Elsa.Models;
using R3;

namespace Elsa.Services.EnabledFeatures
{
    public sealed class EnabledFeaturesProvider : System.IDisposable
    {
        public Feature[] Current => _subject.Value;
        public R3.Observable<Feature[]> Changes => _subject.AsObservable();

        private readonly R3.BehaviorSubject<Feature[]> _subject = new R3.BehaviorSubject<Feature[]>(System.Array.Empty<Feature>());

        public void Dispose()
        {
            _subject.Dispose();
        }

        public void Set(Feature[] features)
        {
            _subject.OnNext(features);
        }
    }
}
