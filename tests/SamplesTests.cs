/*
 * Checks the TextMeshPro sample scene, loaded as scene 1: a pair of dropdowns that report their
 * choices and two validated input fields filled in with the type command.
 */
using Xunit;

namespace Nositel.Tests
{
    /// <summary>The TextMeshPro samples in scene 1, driven by the start program's commands.</summary>
    public class SamplesTests : SceneTest
    {
        public SamplesTests() => Do("load 1");

        [Fact]
        public void DropdownSampleAsksForASelectionThenShowsBothValues()
        {
            Do("click Show");
            // Clicking Show before any choice reports an error, because the placeholder dropdown
            // still holds -1.
            Assert.Equal("Text: Error: Please make a selection", Line("Text"));
            Do("select Plain 2", "select WithPlaceholder 1", "click Show");
            Assert.Equal("Text: Selected values: / 2 - 1", Line("Text"));
        }

        [Fact]
        public void DigitFieldKeepsOnlyDigits()
        {
            Do("type Digits a1b2");
            Assert.Equal("Digits: 12", Line("Digits"));
        }

        [Fact]
        public void PhoneFieldFormatsDigitsAndRefusesLetters()
        {
            Do("type Phone 555x1234a567");
            // Letters are refused, and the ten digits are grouped as (555) 123-4567.
            Assert.Equal("Phone: (555) 123-4567", Line("Phone"));
        }
    }
}
