/*
 * Tests the text transforms: the output of each on sample text, that random case changes nothing
 * but case, that empty and null input give empty output, and that the functions are grouped into
 * sections with a resource string for each. Each transform is called on its TransformFunction
 * value through an extension method.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using TransformText;
using Xunit;

namespace Program.Tests
{
    public class TransformTextTests
    {
        /// <summary>
        /// Line breaks, \n or \r\n, come through unchanged. In title case, of and the stay lower
        /// case inside a line. Camel, snake and kebab case split a capital run such as XMLHttp into
        /// Xml and Http, and split a digit from the letters that follow, so 2go becomes 2Go.
        /// Duplicate removal keeps the first copy of each line, including the first empty one.
        /// Reverse keeps a combining accent after its e.
        /// </summary>
        [Theory]
        [InlineData(TransformFunction.CapitalizedCase, "the quick bROWN fox\nisn't over", "The Quick Brown Fox\nIsn't Over")]
        [InlineData(TransformFunction.TitleCase, "the lord OF the rings\nwhat is it for", "The Lord of the Rings\nWhat Is It For")]
        [InlineData(TransformFunction.UpperCase, "Mixed text 1", "MIXED TEXT 1")]
        [InlineData(TransformFunction.LowerCase, "Mixed TEXT 1", "mixed text 1")]
        [InlineData(TransformFunction.SentenceCase, "  hello WORLD. this is it! ok?\nnew line", "  Hello world. This is it! Ok?\nNew line")]
        [InlineData(TransformFunction.CamelCase, "hello world\nXMLHttp request_id 2go", "HelloWorld\nXmlHttpRequestId2Go")]
        [InlineData(TransformFunction.CamelCaseLowCase, "Hello world\nXMLHttp request_id 2go", "helloWorld\nxmlHttpRequestId2Go")]
        [InlineData(TransformFunction.SnakeCase, "Hello world\r\nXMLHttp requestId", "hello_world\r\nxml_http_request_id")]
        [InlineData(TransformFunction.KebabCase, "Hello world\r\nXMLHttp requestId", "hello-world\r\nxml-http-request-id")]
        [InlineData(TransformFunction.RemoveEmptyLines, "a\r\n\r\n  \r\nb\r\n", "a\r\nb")]
        [InlineData(TransformFunction.RemoveDuplicateLines, "a\nb\na\n\nb\n\nc", "a\nb\n\nc")]
        [InlineData(TransformFunction.Reverse, "abc\r\nde\u0301f", "fe\u0301d\r\ncba")]
        [InlineData(TransformFunction.URLEncoded, "a b&c=d/\u00e9", "a+b%26c%3Dd%2F%C3%A9")]
        [InlineData(TransformFunction.UpsideDown, "Hello, (you)!\nok", "\u029eo\n\u00a1(no\u028e) 'oll\u01ddH")]
        public void EachTransform_GivesItsText(TransformFunction function, string text, string expected)
        {
            Assert.Equal(expected, function.transform(text));
        }

        [Fact]
        public void RandomCase_KeepsTheLettersAndChangesOnlyTheirCase()
        {
            // Two hundred lowercase letters make it near certain that some are turned upper; the
            // second line adds an upper letter, a space, a digit and punctuation, which must come
            // through.
            string text = new string('a', 200) + "\nZ 1!";

            string result = TransformFunction.RandomCase.transform(text);

            // Lowering both sides shows that only case changed and that no character was added or
            // lost.
            Assert.Equal(text.ToLowerInvariant(), result.ToLowerInvariant());
            Assert.Contains(result, char.IsUpper);
            // Some of the first 200 letters stay lower, so the text was not simply uppercased.
            Assert.Contains(result.Take(200), char.IsLower);
        }

        [Fact]
        public void EveryTransform_OfAnEmptyText_IsEmpty()
        {
            foreach (TransformFunction function in Enum.GetValues(typeof(TransformFunction)))
            {
                Assert.Equal(string.Empty, function.transform(string.Empty));
                // null is handled like the empty string by every function.
                Assert.Equal(string.Empty, function.transform(null));
            }
        }

        [Fact]
        public void Functions_AreGroupedBySection_AndEachDescriptionNamesAString()
        {
            var functions = Enum.GetValues(typeof(TransformFunction)).Cast<TransformFunction>().ToList();

            // Ten functions belong to Case; the members of the other sections are compared in enum
            // order.
            Assert.Equal(10, functions.Count(f => f.getSection() == SectionType.Case));
            Assert.Equal(new[] { TransformFunction.RemoveEmptyLines, TransformFunction.RemoveDuplicateLines }, functions.Where(f => f.getSection() == SectionType.Cleanup).ToArray());
            Assert.Equal(new[] { TransformFunction.Reverse, TransformFunction.URLEncoded, TransformFunction.UpsideDown }, functions.Where(f => f.getSection() == SectionType.Other).ToArray());
            foreach (TransformFunction function in functions)
            {
                // The Description of each member holds the resource key for that function's name.
                string key = typeof(TransformFunction).GetField(function.ToString()).GetCustomAttribute<DescriptionAttribute>().Description;
                Assert.False(string.IsNullOrEmpty(TransformText.Properties.Strings.ResourceManager.GetString(key)), key);
            }
            foreach (SectionType section in Enum.GetValues(typeof(SectionType)))
                Assert.NotNull(TransformText.Properties.Strings.ResourceManager.GetString("subsection" + section));
        }
    }
}
