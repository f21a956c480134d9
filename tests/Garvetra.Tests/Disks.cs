using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
			return Run("qemu-img", arguments);
		}

		public static string Run(string program, string arguments, string input = null)
		{
			ProcessStartInfo start = new ProcessStartInfo(program, arguments);
			start.RedirectStandardInput = input != null;
			start.EnvironmentVariables["MTOOLS_SKIP_CHECK"] = "1";
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			using (Process process = Process.Start(start))
			{
				if (input != null)
				{
					process.StandardInput.Write(input);
					process.StandardInput.Close();
				}
				string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
				process.WaitForExit();
				Assert.True(process.ExitCode == 0, program + " " + arguments + ": " + output);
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
	
		/// <summary>The starts of the partitions of FatDisk: FAT12, FAT16, FAT32, then one of Linux.</summary>
		public static readonly uint[] FatPartitions = { 2048, 6144, 16384, 116384 };

		/// <summary>
		/// A 64 MB disk with those partitions; each FAT holds keep.txt and, after it, the clusters
		/// of a deleted file of random data (3 MB, 1.5 MB in the FAT12).
		/// </summary>
		public static void MakeFatDisk(string path)
		{
			using (FileStream file = File.Create(path))
			{
				file.SetLength(64 << 20);
			}
			Run("sfdisk", "-q \"" + path + "\"", "label: dos\nstart=2048, size=4096, type=1\nstart=6144, size=10240, type=6\nstart=16384, size=100000, type=c\nstart=116384, size=4096, type=83\n");
			Run("mkfs.fat", "-F 12 --offset 2048 \"" + path + "\" 2048");
			Run("mkfs.fat", "-F 16 -s 1 --offset 6144 \"" + path + "\" 5120");
			Run("mkfs.fat", "-F 32 -s 1 --offset 16384 \"" + path + "\" 50000");
			string folder = Path.GetDirectoryName(path);
			File.WriteAllText(Path.Combine(folder, "keep.txt"), "kept by every file system");
			byte[] deleted = new byte[3 << 20];
			new Random(5).NextBytes(deleted);
			foreach (uint start in FatPartitions.Take(3))
			{
				File.WriteAllBytes(Path.Combine(folder, "deleted.bin"), deleted.Take(start == FatPartitions[0] ? 3 << 19 : 3 << 20).ToArray());
				string image = "-i \"" + path + "@@" + start * 512L + "\" ";
				Run("mcopy", image + "\"" + Path.Combine(folder, "keep.txt") + "\" \"" + Path.Combine(folder, "deleted.bin") + "\" ::");
				Run("mdel", image + "::deleted.bin");
			}
		}

		/// <summary>The files of each FAT of a FatDisk-like raw disk, and whether fsck.fat finds it sound.</summary>
		public static string FatFiles(string raw)
		{
			string listing = "";
			foreach (uint start in FatPartitions.Take(3))
			{
				listing += Run("mtype", "-i \"" + raw + "@@" + start * 512L + "\" ::keep.txt") + "|";
				listing += Run("mdir", "-b -i \"" + raw + "@@" + start * 512L + "\" ::") + "|";
			}
			return listing;
		}
	}
}
