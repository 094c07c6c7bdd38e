/*
 * Checks the string, XML and file-path helpers against small inputs that cover each branch, such
 * as prefixed, unprefixed and empty values, and wrong roots.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using SOSTAT.Services.Extensions;
using SOSTAT.Services.Infrastructure.Helpers;
using Xunit;

namespace SOSTAT.Services.Tests
{
	public class HelperTests
	{
		/// <summary>
		/// A dotted number gets a "V" prefix and its first part is padded to two digits. Values
		/// that are already prefixed, have no dot, or are empty come back unchanged.
		/// </summary>
		[Theory]
		[InlineData("3.12", "V03.12")]
		[InlineData("12.5", "V12.5")]
		[InlineData("V03.12", "V03.12")]
		[InlineData("123", "123")]
		[InlineData("", "")]
		public void Varno2FeldnrAddsThePrefixOnlyToNumbers(string input, string expected)
		{
			Assert.Equal(expected, input.Varno2Feldnr());
		}

		/// <summary>
		/// The person number is the part after "V." in the first comma-separated entry. It is 0
		/// when nothing follows it or when that part is not numeric.
		/// </summary>
		[Theory]
		[InlineData("V.33.46075793,V.1.2", 33)]
		[InlineData("V.33.46075793.2015027", 33)]
		[InlineData("V.33", 0)]
		[InlineData("V.x.1", 0)]
		public void GetPersonNumberFromVarNoReadsTheFirstEntry(string input, int expected)
		{
			Assert.Equal(expected, input.GetPersonNumberFromVarNo());
		}

		[Fact]
		public void FindFirstNumberGivesTheFirstRunOfDigits()
		{
			Assert.Equal("12", "ab12c34".FindFirstNumber());
			Assert.Equal("", "abc".FindFirstNumber());
		}

		[Fact]
		public void AllAttributesOfADocumentSearchesItsDescendants()
		{
			XDocument doc = XDocument.Parse("<a x='1'><b y='2'><c z='3'/></b></a>");
			Assert.Equal(3, doc.AllAttributes().Count());
			// An element counts its own attribute and those below it, but not its parent's.
			Assert.Equal(2, doc.Root.Element("b").AllAttributes().Count());
		}

		[Fact]
		public void IsFilePathValidNeedsARootAndAFileName()
		{
			Assert.True(FileHelper.IsFilePathValid("/tmp/a.txt"));
			Assert.False(FileHelper.IsFilePathValid("data/a.txt"));
			Assert.False(FileHelper.IsFilePathValid("/tmp/"));
			Assert.False(FileHelper.IsFilePathValid("  "));
		}

		public class Person
		{
			public string Name { get; set; }
		}

		[Fact]
		public void XmlHelperRoundTripsAndChecksTheRoot()
		{
			XNamespace ns = "http://example.org/p";
			XmlSerializerNamespaces names = new XmlSerializerNamespaces();
			names.Add("p", ns.NamespaceName);
			// A 5000-character name checks that long values survive the round trip through the
			// namespaced root.
			string xml = XmlHelper.Serialize(new Person { Name = new string('x', 5000) }, new XmlRootAttribute("person") { Namespace = ns.NamespaceName }, names);

			Assert.Equal(5000, XmlHelper.Deserialize<Person>(xml, ns, "person").Name.Length);
			// Deserialising against a root name other than the one serialised must throw.
			Assert.ThrowsAny<Exception>(() => XmlHelper.Deserialize<Person>(xml, ns, "other"));
		}
	}
}
