/*
 * Holds the drawing settings for arc routes: colours and line thicknesses for the right-side,
 * both-sides, current, next and visited sections, plus one switch for resetting demands. Each
 * colour lives in a Color field that is exposed twice. A read-only Color property marked XmlIgnore
 * serves drawing code, and a string property carries the colour's name, which is the form XML
 * serialization writes and reads. Setting the name converts it with ToColor and raises change
 * notifications for both properties, so bindings to either form refresh. Thickness and switch
 * setters raise one notification each.
 */
using Zalnetec.Library.Visuals.Extensions;
using System.Drawing;
using System.Xml.Serialization;

namespace zalnetec.awm.Configuration
{
    public class ArcRouteConfiguration : TrackBaseConfiguration
    {
        /// <summary>
        /// A named colour, so its Name is the plain colour name; the defaults built with FromArgb
        /// below are not named colours and report their Name as an eight-digit hex ARGB value,
        /// where alpha 200 gives a leading c8.
        /// </summary>
        private Color lineColorRightSide = Color.Red;
        [XmlIgnore]
        public Color LineColorRightSide
        {
            get { return lineColorRightSide; }
        }
        public string LineColorRightSideName
        {
            get { return lineColorRightSide.Name; }
            set
            {
                // The Color property has no setter, so a colour can only be changed through this
                // string; the Color notification is raised as well because its value changes with
                // it.
                lineColorRightSide = value.ToColor();
                OnPropertyChanged(nameof(LineColorRightSideName));
                OnPropertyChanged(nameof(LineColorRightSide));
            }
        }

        private Color lineColorBothSides = Color.Blue;
        [XmlIgnore]
        public Color LineColorBothSides
        {
            get { return lineColorBothSides; }
        }
        public string LineColorBothSidesName
        {
            get { return lineColorBothSides.Name; }
            set
            {
                lineColorBothSides = value.ToColor();
                OnPropertyChanged(nameof(LineColorBothSidesName));
                OnPropertyChanged(nameof(LineColorBothSides));
            }
        }

        /// <summary>
        /// Alpha 200 of 255 makes the current section slightly transparent, while the red and blue
        /// side colours above are opaque.
        /// </summary>
        private Color lineColorCurrentSection = Color.FromArgb(200, Color.Red);
        [XmlIgnore]
        public Color LineColorCurrentSection
        {
            get { return lineColorCurrentSection; }
        }
        public string LineColorCurrentSectionName
        {
            get { return lineColorCurrentSection.Name; }
            set
            {
                lineColorCurrentSection = value.ToColor();
                OnPropertyChanged(nameof(LineColorCurrentSectionName));
                OnPropertyChanged(nameof(LineColorCurrentSection));
            }
        }

        private int lineThicknessCurrentSection = 10;
        public int LineThicknessCurrentSection
        {
            get { return lineThicknessCurrentSection; }
            set
            {
                lineThicknessCurrentSection = value;
                OnPropertyChanged(nameof(LineThicknessCurrentSection));
            }
        }

        private Color lineColorNextSection = Color.FromArgb(200, Color.Blue);
        [XmlIgnore]
        public Color LineColorNextSection
        {
            get { return lineColorNextSection; }
        }
        public string LineColorNextSectionName
        {
            get { return lineColorNextSection.Name; }
            set
            {
                lineColorNextSection = value.ToColor();
                OnPropertyChanged(nameof(LineColorNextSectionName));
                OnPropertyChanged(nameof(LineColorNextSection));
            }
        }

        private int lineThicknessNextSection = 10;
        public int LineThicknessNextSection
        {
            get { return lineThicknessNextSection; }
            set
            {
                lineThicknessNextSection = value;
                OnPropertyChanged(nameof(LineThicknessNextSection));
            }
        }

        /// <summary>
        /// Visited sections use alpha 150, which is more transparent than the 200 used for the
        /// current and next sections.
        /// </summary>
        private Color lineColorVisitedSections = Color.FromArgb(150, Color.Green);
        [XmlIgnore]
        public Color LineColorVisitedSections
        {
            get { return lineColorVisitedSections; }
        }
        public string LineColorVisitedSectionsName
        {
            get { return lineColorVisitedSections.Name; }
            set
            {
                lineColorVisitedSections = value.ToColor();
                OnPropertyChanged(nameof(LineColorVisitedSectionsName));
                OnPropertyChanged(nameof(LineColorVisitedSections));
            }
        }

        private int lineThicknessVisitedSections = 10;
        public int LineThicknessVisitedSections
        {
            get { return lineThicknessVisitedSections; }
            set
            {
                lineThicknessVisitedSections = value;
                OnPropertyChanged(nameof(LineThicknessVisitedSections));
            }
        }

        /// <summary>
        /// Has no initializer, so the switch starts as false.
        /// </summary>
        private bool automaticallyResetOtherDemandsWhenChangingDemandManually;
        public bool AutomaticallyResetOtherDemandsWhenChangingDemandManually
        {
            get { return automaticallyResetOtherDemandsWhenChangingDemandManually; }
            set
            {
                automaticallyResetOtherDemandsWhenChangingDemandManually = value;
                OnPropertyChanged(nameof(AutomaticallyResetOtherDemandsWhenChangingDemandManually));
            }
        }

        /// <summary>
        /// Left empty: no rule is checked for arc route settings, so any colour name or thickness
        /// that the setters accepted stays as set.
        /// </summary>
        public override void Validate()
        {
        }
    }
}
