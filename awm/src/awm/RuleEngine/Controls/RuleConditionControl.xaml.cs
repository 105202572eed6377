/*
 * Code-behind of a control that exposes a single RuleCondition as a bindable dependency property,
 * null by default, and otherwise only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using zalnetec.awm.RuleEngine.Models;

namespace zalnetec.awm.RuleEngine.Controls
{
    public partial class RuleConditionControl : UserControl
    {
        public static readonly DependencyProperty RuleConditionProperty = DependencyProperty.Register(
            "RuleCondition", typeof(RuleCondition), typeof(RuleConditionControl),
            new PropertyMetadata(default(RuleCondition)));

        public RuleCondition RuleCondition
        {
            get { return (RuleCondition) GetValue(RuleConditionProperty); }
            set { SetValue(RuleConditionProperty, value); }
        }

        public RuleConditionControl()
        {
            InitializeComponent();
        }
    }
}
