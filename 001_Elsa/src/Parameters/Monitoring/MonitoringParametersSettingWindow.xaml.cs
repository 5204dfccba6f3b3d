/*
 * Dialog for editing the three monitoring intervals of a persistent parameter object. On
 * construction it reloads the object from the settings service and fills each text box and unit
 * combo box from it. OK parses each box, writes the value back with the chosen unit tag, saves all
 * three and closes with a true dialog result. Typing into the numeric boxes is filtered so only
 * digits and a single decimal point get through.
 */
using Elsa.Models;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace Elsa.Parameters.Monitoring
{
    /// <summary>
    /// 监控参数设置窗口
    /// </summary>
    public partial class MonitoringParametersSettingWindow : Window
    {
        /// <summary>
        /// Matches any character that is neither a digit nor a dot; a match means the typed text is
        /// rejected.
        /// </summary>
        private static readonly Regex NumericRegex = new Regex("[^0-9.]");
        private readonly PersistentMonitoringParameters monitoringParameters;

        public MonitoringParametersSettingWindow(PersistentMonitoringParameters parameters)
        {
            InitializeComponent();
            monitoringParameters = parameters;
            LoadCurrentValues();
        }

        /// <summary>
        /// 加载当前参数值到UI
        /// </summary>
        private void LoadCurrentValues()
        {
            // 重新加载最新的设置值
            monitoringParameters.LoadFromSettings();

            // The settings were just reloaded, so unless that load failed these are the stored
            // values, and values set on the object earlier but never saved are replaced.
            var defaultUpdateInterval = monitoringParameters.GetUpdateIntervalDisplay();
            SetupInputAndUnit(updateIntervalTextBox, updateIntervalUnitComboBox, 
                defaultUpdateInterval.Value, defaultUpdateInterval.Unit);

            var tokenRefreshInterval = monitoringParameters.GetTokenRefreshDisplay();
            SetupInputAndUnit(tokenRefreshTextBox, tokenRefreshUnitComboBox, 
                tokenRefreshInterval.Value, tokenRefreshInterval.Unit);

            var authExpiration = monitoringParameters.GetAuthExpirationDisplay();
            SetupInputAndUnit(authExpirationTextBox, authExpirationUnitComboBox, 
                authExpiration.Value, authExpiration.Unit);
        }

        /// <summary>
        /// 设置输入框和单位选择框
        /// </summary>
        private void SetupInputAndUnit(TextBox textBox, ComboBox unitComboBox, double value, DurationUnit unit)
        {
            // Values are shown at full precision, so pressing OK without edits keeps them: 90
            // seconds shows "90" and 1.5 hours shows "1.5".
            textBox.Text = value.ToString("R");
            SetSelectedUnit(unitComboBox, unit);
        }

        /// <summary>
        /// 设置选中的单位
        /// </summary>
        private void SetSelectedUnit(ComboBox comboBox, DurationUnit unit)
        {
            foreach (ComboBoxItem item in comboBox.Items)
            {
                // Items are matched by comparing their Tag text with the enum name, e.g. Tag
                // "Days" with DurationUnit.Days; if no item matches, the previous selection stays.
                if (item.Tag?.ToString() == unit.ToString())
                {
                    comboBox.SelectedItem = item;
                    break;
                }
            }
        }

        /// <summary>
        /// A box whose text does not parse leaves that interval as it was, yet all three intervals
        /// are still written by SaveToSettings.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 获取并设置更新检测频率
                if (double.TryParse(updateIntervalTextBox.Text, out double updateValue))
                {
                    string updateUnitTag = GetSelectedUnitTag(updateIntervalUnitComboBox);
                    monitoringParameters.SetUpdateInterval(updateValue, updateUnitTag);
                }

                // 获取并设置Token刷新间隔
                if (double.TryParse(tokenRefreshTextBox.Text, out double tokenValue))
                {
                    string tokenUnitTag = GetSelectedUnitTag(tokenRefreshUnitComboBox);
                    monitoringParameters.SetTokenRefreshInterval(tokenValue, tokenUnitTag);
                }

                // 获取并设置认证有效期
                if (double.TryParse(authExpirationTextBox.Text, out double authValue))
                {
                    string authUnitTag = GetSelectedUnitTag(authExpirationUnitComboBox);
                    monitoringParameters.SetAuthExpiration(authValue, authUnitTag);
                }

                // 保存到配置
                monitoringParameters.SaveToSettings();

                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                // Any exception from the steps above lands here, so DialogResult is not set and
                // the window stays open for another try.
                MessageBox.Show($"保存设置时发生错误：{ex.Message}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void NumericInput_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is not TextBox textBox)
            {
                e.Handled = true;
                return;
            }

            // Blocks a second decimal point: typing "." into a box holding "1.5" is rejected,
            // while a box holding "15" accepts it.
            if (e.Text == "." && textBox.Text.Contains("."))
            {
                e.Handled = true;
                return;
            }
            
            // Setting Handled to true swallows the input, so letters such as "a" are dropped and
            // digits pass through.
            e.Handled = NumericRegex.IsMatch(e.Text);
        }

        private string GetSelectedUnitTag(ComboBox comboBox)
        {
            if (comboBox.SelectedItem is ComboBoxItem item && item.Tag != null)
            {
                return item.Tag.ToString()!;
            }
            // With no item selected, or a selected item without a Tag, the value is read as hours.
            return "Hours"; // 默认单位
        }
    }
}
