/*
 * Checks Rule, which parses postfix expressions, evaluates them to integers with or without an
 * FSCItemEnvironment, prints them in infix, and lists the item names they use.
 */
using System;
using BelviLia;

namespace VelvaVio.Tests.BelviLiaTests
{
    /// <summary>
    /// Sharing an xUnit collection keeps these tests from running in parallel with others that use
    /// the item definition files, which the constructor makes sure exist.
    /// </summary>
    [Collection("BelviLia ItemDefs")]
    public class RuleTests
    {
        public RuleTests() { ItemDefFiles.Ensure(); }

        [Fact]
        public void PostfixRuleEvaluatesAndPrintsInfix()
        {
            Rule rule = Rule.Parse("2 3 + 4 *");

            Assert.Equal(20, rule.Eval(null));
            Assert.Equal("(2 + 3) * 4", rule.PrettyPrint(null));
        }

        [Fact]
        public void RightOperandIsTheLastPushed()
        {
            // The second value popped is the left operand: 7 - 2 = 5, 7 / 2 = 3 by integer
            // division, and 1 < 2 gives 1.
            Assert.Equal(5, Rule.Parse("7 2 -").Eval(null));
            Assert.Equal(3, Rule.Parse("7 2 /").Eval(null));
            Assert.Equal(1, Rule.Parse("1 2 <").Eval(null));
        }

        [Fact]
        public void UnaryAndLogicalOperatorsUseZeroAsFalse()
        {
            Assert.Equal(-5, Rule.Parse("5 _").Eval(null));
            Assert.Equal("-5", Rule.Parse("5 _").PrettyPrint(null));
            // _ negates; ! turns 0 into 1, and && then yields 1 for two nonzero operands.
            Assert.Equal(1, Rule.Parse("0 ! 3 &&").Eval(null));
            Assert.Equal(0, Rule.Parse("0 3 &&").Eval(null));
        }

        [Fact]
        public void EnumValuesComeFromTheEnvironmentsDefinition()
        {
            FSCItemEnvironment env = new FSCItemEnvironment(FSCItemDef.GetItemDef(ItemDefFiles.Blockware));
            Rule rule = Rule.Parse("eModeOn 1 ==");

            // eModeOn evaluates to 1 from the Blockware definition and prints by its label, while
            // eModeOff prints as a quoted string.
            Assert.Equal(1, rule.Eval(env));
            Assert.Equal("On == 1", rule.PrettyPrint(env));
            Assert.Equal("\"Switched off\"", Rule.Parse("eModeOff").PrettyPrint(env));
        }

        [Fact]
        public void ItemTokensAreReportedAsReferencedItems()
        {
            Rule rule = Rule.Parse("level 2 + limit <");

            // Tokens that are neither numbers nor operators count as items, listed in the order
            // they appear.
            Assert.Equal(new[] { "level", "limit" }, rule.GetReferencedItems());
            Assert.Equal("level + 2 < limit", rule.PrettyPrint(null));
        }

        [Fact]
        public void EmptyRuleIsTrueAndBadRulesAreRejected()
        {
            Assert.Equal(1, Rule.Parse("").Eval(null));
            // Too few operands fail at parse time, but an unknown function only fails at
            // evaluation.
            Assert.Throws<InvalidOperationException>(() => Rule.Parse("2 +"));
            Assert.Throws<NoSuchFunctionException>(() => Rule.Parse("3 fSqrt").Eval(null));
        }
    }
}
