using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Garvetra.Tests
{
	/// <summary>
	/// Test disks, and qemu-img as the oracle for the formats.
	/// </summary>
	internal static class Disks
	{
		/// <summary>A disk of the given size: patterned megabytes with zero ones between.</summary>
		public static byte[] Pattern(int megabytes, int seed = 1)
		{
			byte[] data = new byte[megabytes << 20];
			Random random = new Random(seed);
			for (int i = 0; i < data.Length; i++)
			{
				if ((i >> 20) % 3 != 1)
				{
					data[i] = (byte)(i % 251 < 200 ? i % 251 : random.Next(256));
				}
			}
			return data;
		}

		public static string Qemu(string arguments)
		{
			ProcessStartInfo start = new ProcessStartInfo("qemu-img", arguments);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			using (Process process = Process.Start(start))
			{
				string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
				process.WaitForExit();
				Assert.True(process.ExitCode == 0, "qemu-img " + arguments + ": " + output);
				return output;
			}
		}

		/// <summary>What qemu-img reads from the image, as raw bytes.</summary>
		public static byte[] QemuRead(string image, string options = "")
		{
			string raw = image + ".qemu.raw";
			Qemu("convert " + options + " -O raw \"" + image + "\" \"" + raw + "\"");
			byte[] data = File.ReadAllBytes(raw);
			File.Delete(raw);
			return data;
		}

		/// <summary>Writes data as a raw file and has qemu-img convert it to the format.</summary>
		public static string Make(WizardDriver wizard, byte[] data, string name, string format, string options = "")
		{
			string raw = wizard.File(name + ".raw");
			File.WriteAllBytes(raw, data);
			string image = wizard.File(name);
			Qemu("convert -f raw -O " + format + " " + options + " \"" + raw + "\" \"" + image + "\"");
			return image;
		}
	}
}
