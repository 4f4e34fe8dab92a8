/*
 * Tests how QuickDeploymentCore reads the Location setting and how it groups the files found under
 * the Deployment folder.
 */
using System;
using System.Linq;
using Xunit;

namespace QuickDeployment.Tests
{
    public class CoreTests
    {
        [Fact]
        public void LocationPicksTheMode()
        {
            using (new TestEnvironment("1"))
            {
                Assert.Equal(UpdateLocation.Client, new QuickDeploymentCore().GetLocation());
            }
            using (new TestEnvironment("2"))
            {
                Assert.Equal(UpdateLocation.Server, new QuickDeploymentCore().GetLocation());
            }
            using (new TestEnvironment("3"))
            {
                // Location "3" is rejected in the constructor with a plain Exception, not an
                // ApplicationException.
                var ex = Assert.Throws<Exception>(() => new QuickDeploymentCore());
                Assert.Equal("配置ファイルが正しくありません。", ex.Message);
            }
        }

        [Fact]
        public void FileListHasOneEntryPerFolder()
        {
            using (var env = new TestEnvironment("1"))
            {
                env.Install(TestEnvironment.ClientKey, "Client");
                env.Deploy("", "A.dll", TestEnvironment.ExeDll);
                // A file at the top of Deployment is listed under ProductDirectory "". A file in a
                // subfolder is listed under that subfolder's name.
                env.Deploy("Product1", "B.dll", TestEnvironment.ExeDll);

                var list = new QuickDeploymentCore().GetNewDllNameList();

                // There is one entry per folder. Each DLL's Location is the folder it was found
                // in, not the install folder.
                Assert.Equal(new[] { "", "Product1" }, list.Select(d => d.ProductDirectory).OrderBy(p => p));
                var top = list.Single(d => d.ProductDirectory == "").DllList.Single();
                Assert.Equal("A.dll", top.FileName);
                Assert.Equal(env.DeploymentDir, top.Location);
                var product = list.Single(d => d.ProductDirectory == "Product1").DllList.Single();
                Assert.Equal("B.dll", product.FileName);
                Assert.Equal(System.IO.Path.Combine(env.DeploymentDir, "Product1"), product.Location);
            }
        }
    }
}
