/*
 * Checks that the generic theme styles the IpV4Input control with a template whose TextBoxes, in
 * document order, carry the expected part names and two-way bindings to the matching byte
 * properties of the templated control. Generic.xaml is loaded by a relative path, so it resolves
 * against the current working directory.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace ALDARIO.Common.WpfIpInput.Tests
{
    public class GenericThemeTests
    {
        #region Namespaces
        private static readonly XNamespace Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        #endregion

        #region Tests
        [Theory]
        [InlineData(0, "PART_FirstByteTextBox", "FirstByte")]
        [InlineData(1, "PART_SecondByteTextBox", "SecondByte")]
        [InlineData(2, "PART_ThirdByteTextBox", "ThirdByte")]
        [InlineData(3, "PART_FourthByteTextBox", "FourthByte")]
        public void IpV4InputTemplateBindsEachPartToItsByte(int position, string partName, string byteProperty)
        {
            // Single throws, failing the test, unless exactly one style targets IpV4Input and it
            // holds exactly one ControlTemplate.
            XElement template = XDocument.Load("Generic.xaml")
                .Descendants(Presentation + "Style")
                .Single(style => (string)style.Attribute("TargetType") == "{x:Type local:IpV4Input}")
                .Descendants(Presentation + "ControlTemplate")
                .Single();

            // ElementAt counts every TextBox descendant in document order, nested ones included,
            // so position 0 is the first one anywhere in the template.
            XElement textBox = template.Descendants(Presentation + "TextBox").ElementAt(position);
            string binding = (string)textBox.Attribute("Text");

            Assert.Equal(partName, (string)textBox.Attribute(Xaml + "Name"));
            // The trailing comma means the path must be followed by more binding settings, so a
            // path like FirstByteValue does not pass for FirstByte.
            Assert.StartsWith("{Binding " + byteProperty + ",", binding);
            Assert.Contains("RelativeSource={RelativeSource TemplatedParent}", binding);
            Assert.Contains("Mode=TwoWay", binding);
        }
        #endregion
    }
}
