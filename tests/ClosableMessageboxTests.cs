using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Lantedor.UnitCertificationTool.CertificationTestEngine.Common;
using Xunit;

namespace Lantedor.UnitCertificationTool.Tests
{
    public class ClosableMessageboxTests
    {
        private static Form Box()
        {
            return (Form)typeof(ClosableMessagebox).GetProperty("CurrentMessageBox", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        private static Control Field(Form box, string name)
        {
            return (Control)typeof(ClosableMessagebox).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
        }

        private static bool Closed(Form box)
        {
            return SpinWait.SpinUntil(() => box.IsDisposed, 5000);
        }

        [Fact]
        public void ShowThenKill()
        {
            ClosableMessagebox.Show("Certification", "Restart the unit");
            Form box = Box();
            Assert.True(box.Visible);
            Assert.Equal("Certification", box.Text);
            Assert.Equal("Restart the unit", Field(box, "EventMessage").Text);
            Assert.Equal("Cancel", Field(box, "BtnCancel").Text);
            Assert.False(ClosableMessagebox.Killed.WaitOne(0));

            ClosableMessagebox.Kill();
            Assert.True(ClosableMessagebox.Killed.WaitOne(0));
            Assert.True(Closed(box));

            ClosableMessagebox.Killed.Reset();
            ClosableMessagebox.Kill();
            Assert.False(ClosableMessagebox.Killed.WaitOne(0));
        }

        [Fact]
        public void SecondShowClosesTheFirstAndTheButtonKills()
        {
            ClosableMessagebox.Show("First", "One", "Stop");
            Form first = Box();
            Assert.Equal("Stop", Field(first, "BtnCancel").Text);

            ClosableMessagebox.Show("Second", "Two");
            Form second = Box();
            Assert.True(Closed(first));
            Assert.NotSame(first, second);
            Assert.True(second.Visible);
            Assert.Equal("Two", Field(second, "EventMessage").Text);
            Assert.False(ClosableMessagebox.Killed.WaitOne(0));

            var button = (Button)Field(second, "BtnCancel");
            second.Invoke(new Action(button.PerformClick));
            Assert.True(ClosableMessagebox.Killed.WaitOne(0));
            Assert.True(Closed(second));

            // Cancel clicked while another thread shows a new box
            ClosableMessagebox.Show("Third", "Three");
            Form third = Box();
            var thirdButton = (Button)Field(third, "BtnCancel");
            third.BeginInvoke(new Action(() => { Thread.Sleep(500); thirdButton.PerformClick(); }));
            Thread.Sleep(100);
            Assert.True(System.Threading.Tasks.Task.Run(() => ClosableMessagebox.Show("Fourth", "Four")).Wait(10000));
            Assert.True(Closed(third));
            Assert.Equal("Four", Field(Box(), "EventMessage").Text);
            ClosableMessagebox.Kill();
        }
    }
}
