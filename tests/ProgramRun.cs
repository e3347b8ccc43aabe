using System.Diagnostics;
using System.Text;

namespace connOrca.Tests
{
    // Runs the built connOrca as a user does, from a folder of its own.
    public static class ProgramRun
    {
        // A folder holding connOrca and, unless null, a settings.ini with the given text.
        public static string Folder(string settings)
        {
            // Each call gets a folder of its own, so one test's settings.ini never reaches
            // another.
            string folder = Directory.CreateTempSubdirectory("connOrca").FullName;
            // dotnet needs the runtimeconfig beside the dll to run it.
            foreach (string file in new[] { "connOrca.dll", "connOrca.runtimeconfig.json" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(folder, file));
            if (settings != null) File.WriteAllText(Path.Combine(folder, "settings.ini"), settings);
            return folder;
        }

        public static Process Start(string dll, params string[] args)
        {
            // UTF-8 is set so that Japanese output compares exactly.
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
            start.ArgumentList.Add(dll);
            foreach (string arg in args) start.ArgumentList.Add(arg);
            return Process.Start(start);
        }

        public static string Output(string folder, params string[] args)
        {
            using Process process = Start(Path.Combine(folder, "connOrca.dll"), args);
            // Output is read to the end before waiting, so a full pipe cannot block the child.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }
}
