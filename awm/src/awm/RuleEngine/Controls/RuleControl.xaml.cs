using System.Windows;
using System.Windows.Controls;
using zalnetec.awm.RuleEngine.Models;

namespace zalnetec.awm.RuleEngine.Controls
{
    /// <summary>
    /// Interaction logic for RuleControl.xaml
    /// </summary>
    public partial class RuleControl : UserControl
    {
        /// <summary>
        /// A dependency property, so the Rule can be bound from XAML. Changes go through SetValue,
        /// so bindings see them. The default is null.
        /// </summary>
        public static readonly DependencyProperty RuleProperty = DependencyProperty.Register(
            "Rule", typeof(Rule), typeof(RuleControl), new PropertyMetadata(default(Rule)));

        public Rule Rule
        {
            get { return (Rule)GetValue(RuleProperty); }
            set { SetValue(RuleProperty, value); }
        }

        /// <summary>
        /// Instantiates a new object of type <see cref="RuleControl"/>.
        /// </summary>
        public RuleControl()
        {
            InitializeComponent();
        }
    }
}
