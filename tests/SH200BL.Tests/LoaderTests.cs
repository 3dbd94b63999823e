using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SH200BL.Tests
{
    public class LoaderTests
    {
        static string run_loader(string folder, string answers)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "SH200BL.dll"));
            info.WorkingDirectory = folder;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            using Process loader = Process.Start(info);
            loader.StandardInput.Write(answers);
            loader.StandardInput.Close();
            string output = loader.StandardOutput.ReadToEnd();
            loader.WaitForExit();
            return output;
        }

        static string new_folder()
        {
            return Directory.CreateTempSubdirectory("SH200BL-").FullName;
        }

        [Fact]
        public void Mistyped_serial_number_is_refused()
        {
            string output = run_loader(new_folder(), "7\n\n");

            Assert.Contains("Incorrect serial number !!!", output);
            Assert.DoesNotContain("Check SH-200 operation mode", output);
        }
    }
}
