/*
 * Writes the source disk as a VDI image of 2048-sector blocks. The header buffer spans the whole
 * metadata area, which is the header plus a 4-byte map entry per block. CopySectors' callback
 * therefore fills the map inside that buffer while it writes each kept block at the next free slot
 * after dataOffset. The header goes to offset 0 last, once the map and the allocated count are
 * known.
 */
using System.IO;

namespace Storage
{
	internal static partial class Module
	{
		private const uint VdiBlockSectors = 2048;

		// The text before the header, by the version combo.
		private static readonly string[] vdiTexts = { "<<< Sun xVM VirtualBox Disk Image >>>\n", "<<< innotek VirtualBox Disk Image >>>\n" };

		/// <summary>
		/// A VirtualBox VDI (1.1) of 1 MB blocks: fixed holds them all, dynamic only those with data.
		/// </summary>
		public static int ConvertToVirtualBox(NativeString path, FaultInfo source, SectorReader reader, ReadCallback progress, object parameter, object options)
		{
			ImageOptions image = (ImageOptions)options;
			DiskInfo info = default(DiskInfo);
			ReadDiskInfo(source, ref info);
			// Rounds up to whole blocks: 4097 sectors give (4097 + 2047) / 2048 = 3.
			uint blocks = (info.SectorCount + VdiBlockSectors - 1) / VdiBlockSectors;
			// 512 header bytes plus the map, rounded up to a sector: 3 blocks give 524 bytes, so
			// data starts at 1024.
			uint dataOffset = (512 + blocks * 4 + 511) / 512 * 512;
			byte[] header = new byte[dataOffset];
			System.Text.Encoding.ASCII.GetBytes(vdiTexts[image.Version]).CopyTo(header, 0);
			Bytes.PutLittle32(header, 64, VdiState.Signature);
			Bytes.PutLittle32(header, 68, 0x00010001);
			Bytes.PutLittle32(header, 72, 400);
			Bytes.PutLittle32(header, 76, image.FixedSize != 0 ? 2u : 1u);
			Bytes.PutLittle32(header, 340, 512);
			Bytes.PutLittle32(header, 344, dataOffset);
			// Cylinders stay 0 when heads or sectors per track is 0, which avoids a division by
			// zero.
			Bytes.PutLittle32(header, 348, info.Heads * info.SectorsPerTrack == 0 ? 0 : info.SectorCount / info.Heads / info.SectorsPerTrack);
			Bytes.PutLittle32(header, 352, info.Heads);
			Bytes.PutLittle32(header, 356, info.SectorsPerTrack);
			Bytes.PutLittle32(header, 360, 512);
			Bytes.PutLittle64(header, 368, (ulong)info.SectorCount * 512);
			Bytes.PutLittle32(header, 376, VdiBlockSectors * 512);
			Bytes.PutLittle32(header, 384, blocks);
			NewIdentifier().CopyTo(header, 392);
			NewIdentifier().CopyTo(header, 408);
			FileStream output = CreateOutput(path.ToString());
			if (output == null)
			{
				return StatusFailed;
			}
			uint allocated = 0;
			int result;
			using (output)
			{
				// Chunks are one block long, so the chunk's first sector divided by 2048 is its
				// block number. In a dynamic image, a block that SkipBlock accepts gets map entry
				// uint.MaxValue and takes no file space.
				result = CopySectors(reader, info.SectorCount, VdiBlockSectors, progress, parameter, delegate(ulong sector, uint count, byte[] data)
				{
					uint block = (uint)(sector / VdiBlockSectors);
					if (image.FixedSize == 0 && SkipBlock(data, (int)count * 512))
					{
						Bytes.PutLittle32(header, 512 + (int)block * 4, uint.MaxValue);
						return;
					}
					Bytes.PutLittle32(header, 512 + (int)block * 4, allocated);
					WriteAt(output, dataOffset + (long)allocated++ * VdiBlockSectors * 512, data, 0, (int)VdiBlockSectors * 512);
				});
				Bytes.PutLittle32(header, 388, allocated);
				WriteAt(output, 0, header, 0, header.Length);
			}
			return FinishOutput(path.ToString(), result);
		}
	}
}
