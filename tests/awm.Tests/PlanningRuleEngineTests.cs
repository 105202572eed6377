using System;
using System.Linq;
using Xunit;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.RuleEngine;
using zalnetec.awm.RuleEngine.Container;
using zalnetec.awm.RuleEngine.Enum;
using zalnetec.awm.RuleEngine.Models;

namespace awm.Tests
{
    public class PlanningRuleEngineTests
    {
        public PlanningRuleEngineTests() => PlanningResources.Get();

        // A condition as the rule editor fills it in: a field definition (the BaseValue), then
        // the operator, the chosen value and the conclusion.
        static RuleCondition Condition(ConditionType type, string field, Operator op, string value, ConditionConclusion? conclusion = null)
        {
            var definition = new Condition { FieldName = field, Operators = op, Type = type };
            definition.Values.Add(new ConditionValue { Name = value, Value = value });
            var condition = new RuleCondition(type) { BaseValue = definition };
            condition.Operand = condition.OperandOptions.Single();
            if (conclusion != null) condition.Conclusion = conclusion.Value;
            return condition;
        }

        static RuleFieldNameContainer[] Containers(params string[] names) =>
            names.Select(n => new RuleFieldNameContainer { Cluster = new Cluster { Name = n } }).ToArray();

        static string[] Names(Rule rule, params string[] names) =>
            RuleEngineExecutor.Execute(Containers(names), new[] { rule }).Select(c => c.Cluster.Name).ToArray();

        [Fact]
        public void HardConditionsFilterAndSoftConditionsRankTheClusters()
        {
            var rule = new Rule();
            rule.RuleConstraints.Add(Condition(ConditionType.Constraint, "Cluster.Name", Operator.NotEqual, "Süd"));
            rule.RuleConditions.Add(Condition(ConditionType.Condition, "Cluster.Name", Operator.Contains, "2"));

            Assert.Equal(new[] { "Nord-2", "Nord-1" }, Names(rule, "Nord-1", "Süd", "Nord-2"));
        }

        [Fact]
        public void AndBindsBeforeOr()
        {
            // (Name contains "Nord" and Count = 0) or Name = "Süd"
            var rule = new Rule();
            rule.RuleConstraints.Add(Condition(ConditionType.Constraint, "Cluster.Name", Operator.Contains, "Nord", ConditionConclusion.And));
            rule.RuleConstraints.Add(Condition(ConditionType.Constraint, "Cluster.Count", Operator.Equal, "0", ConditionConclusion.Or));
            rule.RuleConstraints.Add(Condition(ConditionType.Constraint, "Cluster.Name", Operator.Equal, "Süd"));
            var containers = Containers("Nord", "Süd", "West", "Nord-Ost");
            containers[3].Cluster.Add(new zalnetec.awm.Waste.CollectionPoints.CollectionPoint());

            Assert.Equal(new[] { "Nord", "Süd" }, RuleEngineExecutor.Execute(containers, new[] { rule }).Select(c => c.Cluster.Name));
        }

        [Theory]
        [InlineData(Operator.Greater, new[] { "3" })]
        [InlineData(Operator.GreaterOrEquals, new[] { "2", "3" })]
        [InlineData(Operator.Smaller, new[] { "1" })]
        [InlineData(Operator.SmallerOrEquals, new[] { "1", "2" })]
        public void ComparisonOperatorsCompareTheFieldWithTheValue(Operator op, string[] expected)
        {
            var rule = new Rule();
            rule.RuleConstraints.Add(Condition(ConditionType.Constraint, "Cluster.DumpDuration", op, "2"));

            var containers = Containers("1", "2", "3");
            foreach (var c in containers) c.Cluster.DumpDuration = int.Parse(c.Cluster.Name);

            Assert.Equal(expected, RuleEngineExecutor.Execute(containers, new[] { rule }).Select(c => c.Cluster.Name));
        }

        [Fact]
        public void IncompleteConditionKeepsTheLastCompiledRule()
        {
            var rule = new Rule();
            rule.RuleConstraints.Add(Condition(ConditionType.Constraint, "Cluster.Name", Operator.Equal, "Nord"));
            rule.RuleConstraints.Add(new RuleCondition(ConditionType.Constraint));

            Assert.Equal(new[] { "Nord" }, Names(rule, "Nord", "Süd"));
        }

        [Fact]
        public void RemovedConditionNoLongerCountsNorCutsTheRule()
        {
            var rule = new Rule();
            var removed = Condition(ConditionType.Constraint, "Cluster.Name", Operator.NotEqual, "Nord-1", ConditionConclusion.And);
            rule.RuleConstraints.Add(removed);
            rule.RuleConstraints.Add(Condition(ConditionType.Constraint, "Cluster.Name", Operator.NotEqual, "Süd"));

            rule.RuleConstraints.Remove(removed);
            Assert.Equal(new[] { "Nord-1", "Nord-2" }, Names(rule, "Nord-1", "Süd", "Nord-2"));

            removed.Conclusion = ConditionConclusion.Then;
            Assert.Single(rule.RuleConstraints);
        }

        [Fact]
        public void TypedValueIsComparedWhenTheFieldOffersNoValues()
        {
            var rule = new Rule();
            var condition = new RuleCondition(ConditionType.Constraint) { BaseValue = new Condition { FieldName = "Cluster.Name", Operators = Operator.Equal, Type = ConditionType.Constraint } };
            condition.OperandValue = "Süd";
            rule.RuleConstraints.Add(condition);

            Assert.Equal(new[] { "Süd" }, Names(rule, "Nord", "Süd"));
        }
    }
}
