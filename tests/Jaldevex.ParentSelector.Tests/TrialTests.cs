/*
 * Starts the example host twice on one fresh directory and compares the trial start stored in its
 * farm property file: the first start must write a recent time and the second must keep that exact
 * string.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Jaldevex.ParentSelector.Tests
{
    /// <summary>
    /// J3: the example host's start-up activates the product's feature, whose receiver records the
    /// trial's start in the farm's property bag once.
    /// </summary>
    public class TrialTests
    {
        [Fact]
        public void TheTrialStartsAtTheFirstStartAndIsKeptAcrossRestarts()
        {
            string hostDir = ExampleHost.NewHostDir();
            try
            {
                string started;
                using (new ExampleHost(hostDir))
                {
                    started = TrialStart(hostDir);
                }
                // Parsed as local time and required to lie within the last ten minutes.
                Assert.InRange(DateTime.Parse(started), DateTime.Now.AddMinutes(-10), DateTime.Now);

                using (new ExampleHost(hostDir))
                {
                    Assert.Equal(started, TrialStart(hostDir));
                }
            }
            finally
            {
                Directory.Delete(hostDir, true);
            }
        }

        static string TrialStart(string hostDir)
        {
            XDocument properties = XDocument.Load(Path.Combine(hostDir, "data/farm.properties.xml"));
            // Single also fails the test when the entry is missing or stored twice.
            return properties.Root.Elements("Property")
                .Where(delegate(XElement p) { return (string)p.Attribute("Key") == "Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_Date"; })
                .Select(delegate(XElement p) { return (string)p.Attribute("Value"); })
                .Single();
        }
    }
}
