/*
 * Runs the loader, SH200BL.dll, against the SH200 device program, with both started through dotnet
 * in one fresh temporary folder. upload starts the device on port 7 in the given mode, waits for
 * its ready line, then types port 7 and serial number 0A1B2C3D into the loader and gathers all it
 * prints. The device is killed afterwards, even if an assertion fails. The tests check the
 * loader's status lines and the flash.bin the device writes on a finished upload.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SH200BL.Tests
{
    public class LoaderTests
    {
        /// <summary>
        /// Both programs share the working folder, because the device program links COM7 there and
        /// the loader opens it from there.
        /// </summary>
        static Process start(string folder, string program, params string[] arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet");
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program));
            foreach (string argument in arguments) info.ArgumentList.Add(argument);
            info.WorkingDirectory = folder;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            return Process.Start(info);
        }

        static string run_loader(string folder, string answers)
        {
            using Process loader = start(folder, "SH200BL.dll");
            // Closing the input right after the answers marks the end of what is typed.
            loader.StandardInput.Write(answers);
            loader.StandardInput.Close();
            // Reading all output before WaitForExit keeps a full output pipe from stalling the
            // loader.
            string output = loader.StandardOutput.ReadToEnd();
            loader.WaitForExit();
            return output;
        }

        static string upload(string folder, string deviceSerialNumber, string deviceMode)
        {
            using Process device = start(folder, "SH200.dll", "7", deviceSerialNumber, deviceMode);
            try
            {
                // The device prints this only once both socat links exist and its own end is open,
                // so the loader finds COM7.
                Assert.Contains("ready", device.StandardOutput.ReadLine());
                return run_loader(folder, "7\n0A1B2C3D\n");
            }
            finally
            {
                // Killing the whole tree also stops the socat process the device started.
                device.Kill(true);
            }
        }

        static void assert_flash_holds_firmware(string folder)
        {
            // Size is rounded up to whole 16-byte blocks, e.g. 1000 bytes gives 1015 / 16 = 63
            // blocks, so 1008 bytes, with the tail left at 0xFF.
            byte[] expected = new byte[(Properties.Resources.main.Length + 15) / 16 * 16];

            Array.Fill(expected, (byte)0xFF);
            Properties.Resources.main.CopyTo(expected, 0);
            Assert.Equal(expected, File.ReadAllBytes(Path.Combine(folder, "flash.bin")));
        }

        static string new_folder()
        {
            return Directory.CreateTempSubdirectory("SH200BL-").FullName;
        }

        [Fact]
        public void Mistyped_serial_number_is_refused()
        {
            // An empty serial number line must be refused before any device is contacted.
            string output = run_loader(new_folder(), "7\n\n");

            Assert.Contains("Incorrect serial number !!!", output);
            Assert.DoesNotContain("Check SH-200 operation mode", output);
        }

        [Fact]
        public void Upload_to_device_in_normal_mode()
        {
            string folder = new_folder();
            string output = upload(folder, "0A1B2C3D", "NORM");

            Assert.Contains(": NORMAL MODE", output);
            Assert.Contains("Set service mode operation ...\t\t: OK", output);
            Assert.Contains("Check, if service mode ready ...\t: OK", output);
            Assert.Contains("Update firmware ...\t\t\t: OK", output);
            Assert.Contains("Firmware uploaded succesfully", output);
            assert_flash_holds_firmware(folder);
        }

        [Fact]
        public void Upload_to_device_in_service_mode()
        {
            string folder = new_folder();
            string output = upload(folder, "0A1B2C3D", "BOOT");

            Assert.Contains(": SERVICE MODE", output);
            Assert.DoesNotContain("Set service mode operation", output);
            Assert.Contains("Update firmware ...\t\t\t: OK", output);
            assert_flash_holds_firmware(folder);
        }

        [Fact]
        public void Device_that_does_not_answer()
        {
            string folder = new_folder();
            // The device's number differs from the typed 0A1B2C3D in its last byte, so it ignores
            // every frame, never answers, and never gets the jump that writes flash.bin.
            string output = upload(folder, "0A1B2C3E", "NORM");

            Assert.Contains("Check SH-200 operation mode ...\t\t: ERROR!!!", output);
            Assert.False(File.Exists(Path.Combine(folder, "flash.bin")));
        }
    }
}
