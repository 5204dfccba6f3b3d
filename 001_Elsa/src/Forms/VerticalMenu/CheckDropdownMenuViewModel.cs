using System;
using System.ComponentModel;
using Elsa.Models;

namespace Elsa.Forms.VerticalMenu
{
    /// <summary>
    /// Which entries the check drop-down (CheckDropdownMenu) shows. Each entry is one route of the
    /// check pane and is shown when its feature is enabled; the three plugin checks also need their
    /// plugin. The commands behind the entries are the menu's handler properties, supplied by the
    /// owner.
    /// </summary>
    public sealed class CheckDropdownMenuViewModel : INotifyPropertyChanged
    {
        private readonly Func<Feature, bool> _isFeatureEnabled;
        private readonly bool _hasYoujiyougoPlugin;
        private readonly bool _hasNotationUnifyPlugin;
        private readonly bool _hasLawNamePlugin;

        /// <param name="isFeatureEnabled">Asked again on every read, so a change of its answer shows
        /// after <see cref="Refresh"/>.</param>
        public CheckDropdownMenuViewModel(
            Func<Feature, bool> isFeatureEnabled,
            bool hasYoujiyougoPlugin,
            bool hasNotationUnifyPlugin,
            bool hasLawNamePlugin)
        {
            _isFeatureEnabled = isFeatureEnabled;
            _hasYoujiyougoPlugin = hasYoujiyougoPlugin;
            _hasNotationUnifyPlugin = hasNotationUnifyPlugin;
            _hasLawNamePlugin = hasLawNamePlugin;
        }

        /// <summary>
        /// 表記ゆれ: variant detection, or proofing assist, which includes it.
        /// </summary>
        public bool IsNotationVariationVisible =>
            _isFeatureEnabled(Feature.VariantDetect) || _isFeatureEnabled(Feature.ProofingAssist);

        /// <summary>
        /// 見落とし訂正: missed-change detection, or proofing assist, which includes it.
        /// </summary>
        public bool IsCorrectionMissVisible =>
            _isFeatureEnabled(Feature.MissedChangeDetect) || _isFeatureEnabled(Feature.ProofingAssist);

        /// <summary>
        /// 用字用語.
        /// </summary>
        public bool IsTerminologyErrorVisible => _hasYoujiyougoPlugin && _isFeatureEnabled(Feature.Youjiyougo);

        /// <summary>
        /// 表記統一.
        /// </summary>
        public bool IsTypoVisible => _hasNotationUnifyPlugin && _isFeatureEnabled(Feature.NotationUnify);

        /// <summary>
        /// 法令名.
        /// </summary>
        public bool IsLegalNameErrorVisible => _hasLawNamePlugin && _isFeatureEnabled(Feature.LawName);

        /// <summary>
        /// True while at least one entry is shown.
        /// </summary>
        public bool HasVisibleItems =>
            IsNotationVariationVisible || IsCorrectionMissVisible || IsTerminologyErrorVisible
            || IsTypoVisible || IsLegalNameErrorVisible;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Announces every flag as changed (an empty property name), so bindings read them again.
        /// </summary>
        public void Refresh()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
    }
}
