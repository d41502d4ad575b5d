/*
 * Checks that a new main form is shown with its title, and that CRC gives 0x31C3 for the nine
 * ASCII digits, the usual CRC-16 check input.
 */
using System.Text;
using WELLANO.Shared;
using Xunit;

namespace GSatMicroToolkit.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void MainWindowOpensAsMainStartsIt()
        {
            using (var form = Ui.NewForm())
            {
                Assert.True(form.Visible);
                Assert.StartsWith("GSatMicro Toolkit", form.Text);
                form.Close();
            }
        }

        [Fact]
        public void CrcGivesTheCrc16CheckValue()
        {
            Assert.Equal(0x31C3, new CRC().ComputeChecksum(Encoding.ASCII.GetBytes("123456789")));
        }
    }
}
