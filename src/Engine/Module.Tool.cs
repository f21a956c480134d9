using System;
using System.IO;

namespace Storage
{
	internal static partial class Module
	{
		private static OperationStatus defaultStatus;

		public static ref OperationStatus DefaultStatus()
		{
			return ref defaultStatus;
		}

		/// <summary>
		/// 0 when the image tool can rewrite the image: a sparse VMDK, dynamic VHD or dynamic VDI
		/// with no parent (a child's own blocks cannot be told from its parent's); else 1.
		/// </summary>
		public static uint GetImageFlags(DecodeState state)
		{
			uint type = state.ImageType;
			return (type == TypeVmdkSparse || type == TypeVhdDynamic || type == TypeVdiDynamic) && HasParentImage(state) == 0 ? 0u : 1u;
		}

		public static int HasParentImage(DecodeState state)
		{
			BlockImageState blocks = state as BlockImageState;
			VmdkState vmdk = state as VmdkState;
			return (blocks != null && blocks.Parent != null) || (vmdk != null && vmdk.Parent != null) ? 1 : 0;
		}

		public static void InitStatus(ref OperationStatus status)
		{
			status = default(OperationStatus);
		}

		/// <summary>Removes the rewritten file of a run that did not end well.</summary>
		public static void FreeStatus(ref OperationStatus status)
		{
			Discard(ref status);
		}

		/// <summary>Puts the rewritten file in place of the image.</summary>
		public static void CommitStatus(ref OperationStatus status, ref OperationStatus result)
		{
			TextBuffer text = default(TextBuffer);
			Commit(ref status, ref text);
			result = status;
		}

		/// <summary>
		/// Rewrites the image at path, in its own format, to a temporary file: mode 1 compacts it
		/// (blocks of zeros, and what the unused segment marks, are left out), mode 0 decompresses
		/// it (every block written). The status holds the file for CommitStatus or FreeStatus.
		/// </summary>
		public static int CompactImage(NativeString path, FaultInfo image, Segment unused, ref OperationStatus status, byte mode, ReadCallback progress, object parameter)
		{
			status = Rewrite(path);
			allocateAll = mode == 0;
			try
			{
				return Rewrite(ref status, image, CreateReader(image, unused), progress, parameter);
			}
			finally
			{
				allocateAll = false;
			}
		}

		/// <summary>
		/// Makes a differencing VMDK at differencePath over the image at path: it holds nothing
		/// yet, so it reads as its parent.
		/// </summary>
		public static int CreateDifference(DecodeState state, NativeString path, NativeString differencePath)
		{
			string parent = Path.GetFullPath(path.ToString());
			string child = differencePath.ToString();
			string parentCid;
			VmdkState vmdk = state as VmdkState;
			if (vmdk == null || !vmdk.Values.TryGetValue("CID", out parentCid))
			{
				parentCid = "ffffffff";
			}
			VmdkExtentWriter writer = new VmdkExtentWriter(child, state.Geometry.SectorCount, false, false);
			string extent = "RW " + state.Geometry.SectorCount + " SPARSE \"" + Path.GetFileName(child) + "\"\n";
			writer.Descriptor = VmdkDescriptor("monolithicSparse", extent, state.Geometry, 0, 4, "parentCID=" + parentCid + "\nparentFileNameHint=\"" + parent + "\"\n");
			try
			{
				writer.Open();
				writer.Finish();
				return 0;
			}
			catch (IOException)
			{
				writer.Close(true);
				return StatusFailed;
			}
		}
	}
}
