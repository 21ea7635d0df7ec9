using PelroNex.Controls;
using System;
using System.Linq;
using System.Windows.Forms;

namespace PelroNex.Example
{
    /// <summary>
    /// Opens a project folder, prints what the project reports and shows one frame in the stereo
    /// measuring control; closing the window saves the measures and the setup.
    /// Usage: PelroNex.Example.exe &lt;project folder&gt; [frame]
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: PelroNex.Example.exe <project folder> [frame]");
                return 1;
            }
            var folder = args[0];
            // A frame that is not a whole number makes int.Parse throw; with no frame given, frame
            // 0 is shown.
            var frame = args.Length > 1 ? int.Parse(args[1]) : 0;
            Application.EnableVisualStyles();
            // The project is disposed only after Application.Run returns, so the FormClosing saves
            // still see it open.
            using (var project = GeoRefStereoAviProject.FromFolder(folder))
            {
                Console.WriteLine($"Frames: {project.NumOfFrames}, {project.StartDateTime:O} to {project.EndDateTime:O}");
                foreach (var trajectory in project.Trajectories)
                    Console.WriteLine($"Video: {trajectory.Count} positions, {trajectory.First().DateTime:O} to {trajectory.Last().DateTime:O}");
                Console.WriteLine($"Mean error: {project.GetMeanError()}");
                Console.WriteLine($"Repeatability error: {project.GetRepeatabilityError()}");

                var view = new StereoPicDgv { Dock = DockStyle.Fill, Project = project };
                view.Image = project.GetFrame(frame);
                var form = new Form { Text = $"PelroNex - {folder} - frame {frame}", Width = 1400, Height = 800 };
                form.Controls.Add(view);
                form.FormClosing += (s, e) =>
                {
                    project.SaveShapes(folder);
                    project.SaveProjectSetup(folder);
                };
                // Show(form) makes the left picture owned by the main window, so it closes and
                // minimizes with it.
                new Form { Text = "Left picture", Width = 700, Height = 600, Controls = { new PicDgv { Dock = DockStyle.Fill, Image = view.Image.LeftFrame } } }.Show(form);
                Application.Run(form);
            }
            return 0;
        }
    }
}
