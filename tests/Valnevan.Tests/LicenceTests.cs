/*
 * Builds a licence reader over an empty test folder and checks that it reports no valid licence
 * and shows a not-found message.
 */
using System.Windows;
using Melvovia;
using Xunit;

namespace Valnevan.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void NoLicenceFileIsNotValidAndSaysSo()
        {
            MessageBox.Shown.Clear();
            CLicence licence = new CLicence("PT4_lic.dat", new TestData().Folder);
            Assert.False(licence.IsValid());
            Assert.Contains(MessageBox.Shown, m => m.StartsWith("Licence not fond in any of these locations"));
        }
    }
}
