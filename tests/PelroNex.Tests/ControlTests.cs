using PelroNex.Controls;
using PelroNex.Photogrammetry;
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace PelroNex.Tests
{
    public class ControlTests
    {
        static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

        [Fact]
        public void AddPointMatchesNamesAndListsTheClickedPoint()
        {
            var folder = ProjectFolder.Create();
            using (var project = GeoRefStereoAviProject.FromFolder(folder))
            using (var form = new Form { Width = 1200, Height = 800 })
            {
                var view = new StereoPicDgv { Dock = DockStyle.Fill, Project = project };
                view.Image = project.GetFrame(7);
                form.Controls.Add(view);
                form.Show();
                Application.DoEvents();
                var grid = Field<DataGridView>(view, "_grid");
                var pic1 = Field<Geonoesis.WinForm.Controls.ZoomablePictureBox>(view, "pic1");
                var wp = (WorldStereoImagePoint)Call(view, "GetWorldPoint", pic1, new PointF(150, 100));
                Assert.NotNull(wp);
                Call(view, "addPoint", wp);
                Application.DoEvents();
                Console.WriteLine("grid rows " + grid.Rows.Count);
                Assert.Equal(1, grid.Rows.Count);
            }
        }
    }
}
