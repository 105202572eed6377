using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.RuleEngine.Container;
using zalnetec.awm.RuleEngine.Interfaces;
using zalnetec.awm.RuleEngine.Models;
using zalnetec.awm.Waste.CollectionPoints;
using Zennetia.SyraLor;

namespace zalnetec.awm.RuleEngine.CustomRules
{
    /// <summary>
    /// A custom rule to check for polygon.
    /// </summary>
    /// <seealso cref="zalnetec.awm.RuleEngine.Interfaces.IRuleImplementation{zalnetec.awm.RuleEngine.Container.RuleFieldNameContainer}" />
    /// <seealso cref="RuleFieldNameContainer" />
    public class RegionRule : IRuleImplementation<RuleFieldNameContainer>
    {
        /// <summary>
        /// Gets a value indicating whether this instance is value source.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is value source; otherwise, <c>false</c>.
        /// </value>
        public bool IsValueSource => true;

        /// <summary>
        /// Gets a value indicating whether this instance is executor.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is executor; otherwise, <c>false</c>.
        /// </value>
        public bool IsExecutor => true;

        /// <summary>
        /// Returns ConditionValue objects which names and values are equal to the polygon names.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ConditionValue> GetValues()
        {
            // Each region name becomes both the display name and the stored value, so the value
            // later read as TargetValue is the name used to look the region up again.
            IEnumerable<string> regionNames = Impl.Instance.Resources.GetAll<GeographicRegion>().Select(r => r.Name);
            List<ConditionValue> conditionValues = new List<ConditionValue>();
            foreach (string regionName in regionNames)
            {
                conditionValues.Add(new ConditionValue { Name = regionName, Value = regionName });
            }

            return conditionValues;
        }

        /// <summary>
        /// Evaluates whether the polygon with name <paramref name="ruleCondition"/> ::TargetValue contains the waste source.
        /// </summary>
        /// <param name="ruleFieldNameContainer">Property container of intended implementing Class RuleFieldNameContainer.</param>
        /// <param name="ruleCondition">Contains operator, TargetValue, etc. of currently assessed condition in the rule.</param>
        /// <returns></returns>
        public bool ExecuteRule(RuleFieldNameContainer ruleFieldNameContainer,
                                IRuleCondition         ruleCondition)
        {
            // TargetValue is cast straight to string and used as the region key; a non-string
            // target value throws here.
            GeographicRegion region = Impl.Instance.Resources.Get<GeographicRegion>((string)ruleCondition.TargetValue);
            CollectionPoint  point  = ruleFieldNameContainer.BinCoverage.Bin.CollectionPoint;
            // Latitude comes first in the LatLon constructor, matching the order the point stores
            // them.
            LatLon           latLon = new LatLon(point.Latitude, point.Longitude);
            // The result depends only on region membership; the condition's operator is not
            // consulted by this rule.
            return region.Contains(latLon);
        }
    }
}
