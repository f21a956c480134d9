/*
 * Checks that each source format reads back the same bytes as Disks.QemuRead, by making images
 * with Disks.Make or by hand and converting them through the wizard to a plain raw file.
 * ReadThroughWizard is the common path: OpenSource, then Next on each expected page with its
 * defaults, then ConvertTo. Compressed qcow, Bochs redolog and sparse files, differencing VDI and
 * a VirtualBox settings file are laid out byte by byte here. Further tests cover the password
 * page, the stored geometry page and images that cannot be read.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using App.About;
using Storage;
using Xunit;

namespace Garvetra.Tests
{
	public class SourceTests
	{
		/// <summary>Opens the source, answers the pages it needs with their defaults, converts to plain raw.</summary>
		private static byte[] ReadThroughWizard(WizardDriver wizard, string image, params int[] pages)
		{
			RawAndBlankTests.OpenSource(wizard, image);
			// Each value in pages is asserted as the current page before Next, so the list must
			// name every page between the source and the destination type page, in order. The
			// output always goes to out.raw in the wizard's folder.
			foreach (int page in pages)
			{
				Assert.Equal(page, wizard.PageIndex);
				wizard.Next();
			}
			string output = wizard.File("out.raw");
			Assert.Equal(WizardDriver.Text("CppMessage2"), RawAndBlankTests.ConvertTo(wizard, DiskFormat.PlainImage, output));
			return File.ReadAllBytes(output);
		}

		[Theory]
		[InlineData("monolithicSparse")]
		[InlineData("monolithicFlat")]
		[InlineData("streamOptimized")]
		public void VmdkReadsAsQemuReadsIt(string subformat)
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				string image = Disks.Make(wizard, Disks.Pattern(3), "disk.vmdk", "vmdk", "-o subformat=" + subformat);
				Assert.Equal(Disks.QemuRead(image), ReadThroughWizard(wizard, image));
			}
		}

		[Fact]
		public void VmdkSplitInSparseAndFlatExtentsReadsAsQemuReadsIt()
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				byte[] data = Disks.Pattern(2);
				File.WriteAllBytes(wizard.File("part1.img"), data.Take(1 << 20).ToArray());
				Disks.Make(wizard, data.Skip(1 << 20).ToArray(), "part2.vmdk", "vmdk");
				// The descriptor lists a 2048-sector FLAT extent, part1.img from offset 0, then a
				// 2048-sector SPARSE extent, part2.vmdk. Each 2048 × 512 bytes is the 1 MB that
				// each half of data holds.
				File.WriteAllText(wizard.File("split.vmdk"), "# Disk DescriptorFile\nversion=1\nCID=fffffffe\nparentCID=ffffffff\ncreateType=\"twoGbMaxExtentSparse\"\n# Extent description\n"
					+ "RW 2048 FLAT \"part1.img\" 0\nRW 2048 SPARSE \"part2.vmdk\"\n\nddb.geometry.heads = \"16\"\nddb.geometry.sectors = \"63\"\n");
				// Checking the reference read first shows that the handwritten descriptor itself
				// is valid.
				Assert.Equal(data, Disks.QemuRead(wizard.File("split.vmdk")));
				Assert.Equal(data, ReadThroughWizard(wizard, wizard.File("split.vmdk")));
			}
		}

		// Virtual PC's creator sizes a disk by its geometry: 90 cylinders of 4 heads and 17 sectors,
		// below the 6144 sectors of the size field that qemu forces.
		[Theory]
		[InlineData("subformat=fixed", null)]
		[InlineData("subformat=dynamic", null)]
		[InlineData("subformat=dynamic,force_size=on", "vpc ")]
		public void VhdReadsAsQemuReadsIt(string options, string creator)
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				string image = Disks.Make(wizard, Disks.Pattern(3), "disk.vhd", "vpc", "-o " + options);
				// For the forced-size case both footer copies, at the file start and in its last
				// 512 bytes, get the creator text and a geometry, and their checksums are
				// recomputed.
				if (creator != null)
				{
					byte[] file = File.ReadAllBytes(image);
					foreach (int footer in new[] { 0, file.Length - 512 })
					{
						System.Text.Encoding.ASCII.GetBytes(creator).CopyTo(file, footer + 28);
						// Bytes 56 to 59 hold 90 as a big-endian 16-bit value, then 4 and 17: 90 ×
						// 4 × 17 = 6120 sectors.
						new byte[] { 0, 90, 4, 17 }.CopyTo(file, footer + 56);
						// The checksum field is zeroed first so that it adds nothing to the sum.
						System.Array.Clear(file, footer + 64, 4);
						// The checksum is the one's complement of the sum of the 512 footer bytes;
						// on a little-endian host, Reverse turns the GetBytes order into
						// big-endian.
						uint sum = ~(uint)file.Skip(footer).Take(512).Sum(value => (long)value);
						System.BitConverter.GetBytes(sum).Reverse().ToArray().CopyTo(file, footer + 64);
					}
					File.WriteAllBytes(image, file);
				}
				Assert.Equal(Disks.QemuRead(image, "-f vpc"), ReadThroughWizard(wizard, image));
			}
		}

		[Theory]
		[InlineData("off")]
		[InlineData("on")]
		public void VdiReadsAsQemuReadsItAfterTheGeometryPage(string preallocation)
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				string image = Disks.Make(wizard, Disks.Pattern(3), "disk.vdi", "vdi", "-o static=" + preallocation);
				// A VDI opens on the existing geometry page, which is passed with its defaults.
				Assert.Equal(Disks.QemuRead(image), ReadThroughWizard(wizard, image, WizardForm.ExistingGeometryPageIndex));
			}
		}

		[Fact]
		public void ParallelsReadsAsQemuReadsIt()
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				string image = Disks.Make(wizard, Disks.Pattern(3), "disk.hdd", "parallels");
				Assert.Equal(Disks.QemuRead(image), ReadThroughWizard(wizard, image));
			}
		}

		[Fact]
		public void QcowReadsAsQemuReadsIt()
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				string image = Disks.Make(wizard, Disks.Pattern(3), "disk.qcow", "qcow");
				Assert.Equal(Disks.QemuRead(image), ReadThroughWizard(wizard, image, WizardForm.ExistingGeometryPageIndex));
			}
		}

		/// <summary>A qcow image whose 64 KB clusters are all compressed (qemu-img cannot write them).</summary>
		private static void WriteCompressedQcow(string path, byte[] data)
		{
			MemoryStream file = new MemoryStream();
			// The 8192-byte block holds the header fields, a one-entry first-level table at byte
			// 64 that points to a second-level table at byte 4096; packed clusters are appended
			// from byte 8192.
			byte[] header = new byte[8192];
			Encoding.ASCII.GetBytes("QFI").CopyTo(header, 0);
			header[3] = 0xfb;
			header[7] = 1;
			Storage.Bytes.PutBig64(header, 24, (ulong)data.Length);
			// 16 gives 64 KB clusters and 9 gives 512 entries per second-level table, so one table
			// covers 32 MB and a single first-level entry is enough.
			header[32] = 16;
			header[33] = 9;
			Storage.Bytes.PutBig64(header, 40, 64);
			Storage.Bytes.PutBig64(header, 64, 4096);
			file.Write(header, 0, header.Length);
			// One packed cluster for each 64 KB of data: 2 MB gives 32 clusters, whose entries
			// fill bytes 4096 to 4351.
			for (int cluster = 0; cluster < data.Length >> 16; cluster++)
			{
				MemoryStream packed = new MemoryStream();
				// leaveOpen is true, so disposing the deflate stream flushes the packed bytes
				// while packed stays usable.
				using (System.IO.Compression.DeflateStream deflate = new System.IO.Compression.DeflateStream(packed, System.IO.Compression.CompressionMode.Compress, true))
				{
					deflate.Write(data, cluster << 16, 1 << 16);
				}
				// Sets bit 63, puts the packed length from bit 47 up and the packed bytes' file
				// offset below it; for the first cluster that offset is 8192.
				ulong entry = 1ul << 63 | (ulong)packed.Length << 47 | (ulong)file.Length;
				byte[] bytes = new byte[8];
				Storage.Bytes.PutBig64(bytes, 0, entry);
				// The entry goes into its table slot, then the position returns to the end, where
				// the packed bytes are appended.
				long end = file.Length;
				file.Position = 4096 + cluster * 8;
				file.Write(bytes, 0, 8);
				file.Position = end;
				packed.WriteTo(file);
			}
			File.WriteAllBytes(path, file.ToArray());
		}

		[Fact]
		public void CompressedQcowReadsAsQemuReadsIt()
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				string image = wizard.File("packed.qcow");
				WriteCompressedQcow(image, Disks.Pattern(2));
				// With every cluster compressed, the 2 MB disk takes under 1 MB of file.
				Assert.True(new FileInfo(image).Length < 1 << 20);
				Assert.Equal(Disks.Pattern(2), Disks.QemuRead(image));
				Assert.Equal(Disks.Pattern(2), ReadThroughWizard(wizard, image, WizardForm.ExistingGeometryPageIndex));
			}
		}

		[Fact]
		public void EncryptedQcowTakesItsPassword()
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				// A disk that starts with random data: the right password is taken all the same.
				byte[] data = Disks.Pattern(2);
				byte[] noise = new byte[4096];
				// Seed 3 makes the noise the same on every run.
				new System.Random(3).NextBytes(noise);
				noise.CopyTo(data, 0);
				const string secret = "--object secret,id=key,data=garvetra";
				string image = Disks.Make(wizard, data, "crypt.qcow", "qcow", secret + " -o encrypt.format=aes,encrypt.key-secret=key");
				RawAndBlankTests.OpenSource(wizard, image);
				Assert.Equal(WizardForm.PasswordPageIndex, wizard.PageIndex);
				Assert.Equal(WizardDriver.Text("IqpppHeaderSubTitle"), wizard.Page.SubCaption);

				wizard.Type("passwordBox", "garvetra-garvetra");
				wizard.Next();
				Assert.Equal(WizardForm.PasswordPageIndex, wizard.PageIndex);
				// The rejected 17-character password is selected whole.
				Assert.Equal(17, wizard.Field<TextBox>("passwordBox").SelectionLength);

				wizard.Type("passwordBox", "garvetra");
				wizard.Next();
				// The right password leads on to the existing geometry page.
				Assert.Equal(WizardForm.ExistingGeometryPageIndex, wizard.PageIndex);
				wizard.Next();
				RawAndBlankTests.ConvertTo(wizard, DiskFormat.PlainImage, wizard.File("out.raw"));
				Assert.Equal(data, File.ReadAllBytes(wizard.File("out.raw")));
			}
		}
	
		private static byte[] Filled(int megabytes)
		{
			// Bytes cycle from 1 to 13 (i = 12 gives 13, i = 13 gives 1), so no byte is zero and
			// no 64 KB extent of it is empty.
			return Enumerable.Range(0, megabytes << 20).Select(i => (byte)(i % 13 + 1)).ToArray();
		}

		/// <summary>A differencing VDI: a dynamic one made by qemu-img, marked as type 4.</summary>
		private static void MakeDifferencingVdi(WizardDriver wizard, byte[] data, string name)
		{
			string image = Disks.Make(wizard, data, name, "vdi");
			byte[] bytes = File.ReadAllBytes(image);
			// Only byte 76 changes; the rest stays as Disks.Make wrote it.
			bytes[76] = 4;
			File.WriteAllBytes(image, bytes);
		}

		/// <summary>
		/// {1} and {2} stay literal text, since the string only goes through Replace, which swaps
		/// CHILD for the differencing file's name.
		/// </summary>
		private const string Settings = "<?xml version=\"1.0\"?>\n<VirtualBox xmlns=\"http://www.innotek.de/VirtualBox-settings\" version=\"1.2-linux\">"
			+ "<Global><DiskRegistry><HardDisks><HardDisk uuid=\"{1}\" type=\"normal\"><VirtualDiskImage filePath=\"base.vdi\"/>"
			+ "<DiffHardDisk uuid=\"{2}\"><VirtualDiskImage filePath=\"CHILD\"/></DiffHardDisk></HardDisk></HardDisks></DiskRegistry></Global></VirtualBox>";

		[Fact]
		public void VirtualBoxSettingsOpenTheChosenDiskOverItsParent()
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				byte[] parent = Filled(3);
				byte[] child = Disks.Pattern(3, 2);
				Disks.Make(wizard, parent, "base.vdi", "vdi");
				MakeDifferencingVdi(wizard, child, "child.vdi");
				File.WriteAllText(wizard.File("VirtualBox.xml"), Settings.Replace("CHILD", "child.vdi"));
				string[] shown = null;
				wizard.OnDialog = dialog =>
				{
					// Only the dialog holding a TreeView is handled: it records the root and its
					// first child, selects the child and accepts.
					TreeView tree = dialog.Controls.OfType<TreeView>().SingleOrDefault();
					if (tree == null)
					{
						return false;
					}
					shown = new[] { tree.Nodes[0].Text, tree.Nodes[0].Nodes[0].Text };
					tree.SelectedNode = tree.Nodes[0].Nodes[0];
					((Form)dialog).AcceptButton.PerformClick();
					return true;
				};

				byte[] read = ReadThroughWizard(wizard, wizard.File("VirtualBox.xml"), WizardForm.ExistingGeometryPageIndex);
				Assert.Equal(new[] { wizard.File("base.vdi"), wizard.File("child.vdi") }, shown);
				// The expected bytes take the child's first and third megabytes and the parent's
				// second, where the parent shows through the child.
				byte[] expected = child.Take(1 << 20).Concat(parent.Skip(1 << 20).Take(1 << 20)).Concat(child.Skip(2 << 20)).ToArray();
				Assert.Equal(expected, read);
			}
		}

		[Fact]
		public void VirtualBoxSettingsWithAMissingDiskAreReadAsRaw()
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				Disks.Make(wizard, Filled(1), "base.vdi", "vdi");
				File.WriteAllText(wizard.File("VirtualBox.xml"), Settings.Replace("CHILD", "missing.vdi"));
				// With the differencing file missing, the settings file opens on the raw geometry
				// page.
				RawAndBlankTests.OpenSource(wizard, wizard.File("VirtualBox.xml"));
				Assert.Equal(WizardForm.GeometryPageIndex, wizard.PageIndex);
			}
		}

		/// <summary>A Bochs redolog of 64 KB extents holding the nonzero extents of data.</summary>
		internal static byte[] BochsRedolog(byte[] data, string subtype)
		{
			// A 4-byte catalog entry for each 64 KB extent follows the 512-byte header: 3 MB of
			// data gives 48 extents and a 704-byte header.
			int extents = data.Length >> 16;
			MemoryStream file = new MemoryStream();
			byte[] header = new byte[512 + extents * 4];
			Encoding.ASCII.GetBytes("Bochs Virtual HD Image").CopyTo(header, 0);
			Encoding.ASCII.GetBytes("Redolog").CopyTo(header, 32);
			Encoding.ASCII.GetBytes(subtype).CopyTo(header, 48);
			Storage.Bytes.PutLittle32(header, 64, 0x00020000);
			// From byte 68: header size 512, extent count, bitmap size 16, extent size 1 << 16
			// and, at 88, the disk length.
			Storage.Bytes.PutLittle32(header, 68, 512);
			Storage.Bytes.PutLittle32(header, 72, (uint)extents);
			Storage.Bytes.PutLittle32(header, 76, 16);
			Storage.Bytes.PutLittle32(header, 80, 1 << 16);
			Storage.Bytes.PutLittle64(header, 88, (ulong)data.Length);
			uint used = 0;
			for (int extent = 0; extent < extents; extent++)
			{
				// An all-zero extent gets uint.MaxValue and is not stored; the others get 0, 1, 2
				// and so on, in the order the second loop writes them.
				bool empty = data.Skip(extent << 16).Take(1 << 16).All(b => b == 0);
				Storage.Bytes.PutLittle32(header, 512 + extent * 4, empty ? uint.MaxValue : used++);
			}
			file.Write(header, 0, header.Length);
			for (int extent = 0; extent < extents; extent++)
			{
				if (Storage.Bytes.Big32(header, 512 + extent * 4) != uint.MaxValue)
				{
					// 16 bytes of 0xff set 128 bits, one for each 512-byte sector of a 64 KB
					// extent, and the bitmap is padded to a 512-byte block ahead of the extent's
					// data.
					byte[] bitmap = new byte[512];
					for (int i = 0; i < 16; i++)
					{
						bitmap[i] = 0xff;
					}
					file.Write(bitmap, 0, 512);
					file.Write(data, extent << 16, 1 << 16);
				}
			}
			return file.ToArray();
		}

		[Fact]
		public void BochsRedologAsksHeadsSectorsAndTheBaseImage()
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				byte[] data = Disks.Pattern(3);
				File.WriteAllBytes(wizard.File("growing.img"), BochsRedolog(data, "Growing"));
				// The reference read shows the built redolog is readable on its own before the
				// wizard opens it.
				Assert.Equal(data, Disks.QemuRead(wizard.File("growing.img")));
				RawAndBlankTests.OpenSource(wizard, wizard.File("growing.img"));
				Assert.Equal(WizardForm.ImagePathPageIndex, wizard.PageIndex);
				Assert.Equal("16", wizard.Field<TextBox>("headsBox").Text);
				// A Growing redolog leaves fileNameBox disabled, so no base image is asked for.
				Assert.False(wizard.Field<TextBox>("fileNameBox").Enabled);
				wizard.Next();
				RawAndBlankTests.ConvertTo(wizard, DiskFormat.PlainImage, wizard.File("out.raw"));
				Assert.Equal(data, File.ReadAllBytes(wizard.File("out.raw")));

				for (int i = 0; i < 5; i++)
				{
					wizard.Back();
				}
				Assert.Equal(WizardForm.SourcePageIndex, wizard.PageIndex);
				File.WriteAllBytes(wizard.File("base.img"), Filled(3));
				File.WriteAllBytes(wizard.File("undo.img"), BochsRedolog(data, "Undoable"));
				RawAndBlankTests.OpenSource(wizard, wizard.File("undo.img"));
				Assert.True(wizard.Field<TextBox>("fileNameBox").Enabled);
				// An Undoable redolog needs a base image, and a name that does not exist keeps the
				// image path page with IsppMessage1.
				wizard.Type("fileNameBox", wizard.File("nothing.img"));
				wizard.Next();
				Assert.Equal(WizardForm.ImagePathPageIndex, wizard.PageIndex);
				Assert.Equal(WizardDriver.Text("IsppMessage1"), wizard.Messages.Last());
				wizard.Type("fileNameBox", wizard.File("base.img"));
				wizard.Next();
				RawAndBlankTests.ConvertTo(wizard, DiskFormat.PlainImage, wizard.File("out2.raw"));
				// The expected bytes take the middle megabyte from base.img, where the redolog
				// stores no extent, and the rest from data.
				byte[] expected = data.Take(1 << 20).Concat(Filled(3).Skip(1 << 20).Take(1 << 20)).Concat(data.Skip(2 << 20)).ToArray();
				Assert.Equal(expected, File.ReadAllBytes(wizard.File("out2.raw")));
			}
		}

		[Fact]
		public void BochsSparseImageReadsBack()
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				byte[] data = Disks.Pattern(3);
				byte[] file = new byte[512 + (2 << 20)];
				// 1 << 20 at 8 and 3 at 12 match three pages of 1 MB. The table at 256 maps page 0
				// to stored page 1, page 1 to none and page 2 to stored page 0.
				Storage.Bytes.PutLittle32(file, 0, 0x02468ace);
				Storage.Bytes.PutLittle32(file, 4, 2);
				Storage.Bytes.PutLittle32(file, 8, 1 << 20);
				Storage.Bytes.PutLittle32(file, 12, 3);
				Storage.Bytes.PutLittle64(file, 16, (ulong)data.Length);
				Storage.Bytes.PutLittle32(file, 256, 1);
				Storage.Bytes.PutLittle32(file, 260, uint.MaxValue);
				Storage.Bytes.PutLittle32(file, 264, 0);
				// The stored pages first go right after the 512-byte header: data's first megabyte
				// as stored page 1 and its third as stored page 0.
				System.Array.Copy(data, 0, file, 512 + (1 << 20), 1 << 20);
				System.Array.Copy(data, 2 << 20, file, 512, 1 << 20);
				// After growing to 3 MB, both pages move up to byte 1 << 20, so stored page 0 sits
				// at 1 MB and page 1 at 2 MB. Array.Copy handles the overlap, and Clear wipes the
				// old bytes from 512 to 1 MB.
				System.Array.Resize(ref file, (1 << 20) * 3);
				System.Array.Copy(file, 512, file, 1 << 20, 2 << 20);
				System.Array.Clear(file, 512, (1 << 20) - 512);
				File.WriteAllBytes(wizard.File("sparse.img"), file);
				// The unmapped page 1 must read back as data's second megabyte for this to hold.
				Assert.Equal(data, ReadThroughWizard(wizard, wizard.File("sparse.img"), WizardForm.ImagePathPageIndex));
			}
		}

		[Fact]
		public void StoredGeometryIsAskedShownAndTaken()
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				string image = Disks.Make(wizard, Disks.Pattern(1), "disk.qcow", "qcow");
				RawAndBlankTests.OpenSource(wizard, image);
				Assert.Equal(WizardForm.ExistingGeometryPageIndex, wizard.PageIndex);
				// This qcow opens with 16 heads and 63 sectors shown on the stored geometry page.
				Assert.Equal("16", wizard.Field<TextBox>("headsBox").Text);
				Assert.Equal("63", wizard.Field<TextBox>("sectorsBox").Text);
				// "3z" holds a letter, so Next keeps the page.
				wizard.Type("sectorsBox", "3z");
				wizard.Next();
				Assert.Equal(WizardForm.ExistingGeometryPageIndex, wizard.PageIndex);
				wizard.Type("headsBox", "4");
				wizard.Type("sectorsBox", "32");
				wizard.Next();
				Assert.Equal(WizardForm.DestinationTypePageIndex, wizard.PageIndex);
				DiskInfo info = default(DiskInfo);
				Module.ReadDiskInfo(WizardDriver.Field<ConversionContext>(wizard.Form, "context").SourceDisk, ref info);
				// The 1 MB disk is 2048 sectors of 512 bytes, and the typed 4 heads and 32 sectors
				// replace the stored ones.
				Assert.Equal(new uint[] { 2048, 4, 32, 512 }, new[] { info.SectorCount, info.Heads, info.SectorsPerTrack, info.SectorSize });
			}
		}

		[Fact]
		public void KnownKindsThatCannotBeReadGoToTheRawPageAndTheToolWantsAReadableImage()
		{
			using (WizardDriver wizard = new WizardDriver())
			{
				string image = Disks.Make(wizard, Disks.Pattern(1), "disk.qcow2", "qcow2");
				RawAndBlankTests.OpenSource(wizard, image);
				// A qcow2 opens on the raw geometry page in UnsupportedImage mode.
				Assert.Equal(WizardForm.GeometryPageIndex, wizard.PageIndex);
				Assert.Equal(ConversionMode.UnsupportedImage, WizardDriver.Field<ConversionContext>(wizard.Form, "context").Mode);
				wizard.Back();

				// A qcow over a backing file whose parent is not opened.
				Disks.Qemu("create -f qcow -b \"" + image + "\" -F qcow2 \"" + wizard.File("backed.qcow") + "\"");
				RawAndBlankTests.OpenSource(wizard, wizard.File("backed.qcow"));
				Assert.Equal(ConversionMode.UnsupportedImage, WizardDriver.Field<ConversionContext>(wizard.Form, "context").Mode);
				wizard.Back();

				// With a readable qcow named, the command button ends with IsppMessage8 after
				// Pump(100).
				wizard.Type("fileNameTextBox", Disks.Make(wizard, Disks.Pattern(1), "disk.qcow", "qcow"));
				wizard.Field<Button>("commandButton").PerformClick();
				wizard.Pump(100);
				Assert.Equal(WizardDriver.Text("IsppMessage8"), wizard.Messages.Last());
			}
		}
	}
}
