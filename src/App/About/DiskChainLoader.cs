/*
 * Reads a settings XML file and flattens its registered hard disks into a list of DiskEntry items,
 * following each disk's chain of difference images. TryLoadDisks checks the file and selects every
 * top-level HardDisk element. CollectInformation resolves one image path, appends it, then
 * recurses into the nested DiffHardDisk with the new entry's index as parent, so every parent
 * precedes its children in the list. Any failure or exception yields false, though entries
 * appended before the failure stay in the list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Storage;

namespace App.About
{
	internal class DiskChainLoader
	{
		const uint MaximumSettingsLength = 1048576;
		
		public static bool TryLoadDisks(NativeString fileName, List<DiskEntry> disks) {
			try {
				long length = 0;
				// A zero return from GetFileLength or a file over 1 MiB (1048576 bytes) rejects
				// the load before any parsing.
				if (Module.GetFileLength(fileName, ref length) == 0) return false;
				if (length > MaximumSettingsLength) return false;
				TextBuffer path = default(TextBuffer);
				Module.LoadText(ref path, fileName);
				string settingsPath = path.GetString();
				XmlDocument doc = new XmlDocument();
				// With no resolver, loading does not fetch external DTDs or entities.
				doc.XmlResolver = null;
				doc.Load(settingsPath);
				XmlElement root = doc.DocumentElement;
				XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
				ns.AddNamespace("vb", "http://www.innotek.de/VirtualBox-settings");
				XmlNodeList nodes = root.SelectNodes("/vb:VirtualBox/vb:Global/vb:DiskRegistry/vb:HardDisks/vb:HardDisk", ns);
				foreach (XmlNode node in nodes) {
					// uint.MaxValue marks a top-level disk with no parent.
					if (!CollectInformation(node as XmlElement, ns, ref path, disks, uint.MaxValue)) return false;
				}
				return true;
			}
			catch (Exception ex) {
				return false;
			}
		}
		
		static bool CollectInformation(XmlElement element, XmlNamespaceManager ns, ref TextBuffer path, List<DiskEntry> disks, uint parentIndex) {
			try {
				XmlElement image = element.SelectSingleNode("vb:VirtualDiskImage", ns) as XmlElement;
				if (image == null) return false;
				string diskPath = image.Attributes["filePath"].InnerText;
				if (TextBuffer.PathSeparator == 0) {
					diskPath = diskPath.Replace("/", "\\");
				}
				
				// Captured before Add, this is the index the new entry will occupy; for example
				// the first disk gets 0, and its difference image, added next, records parentIndex
				// 0.
				uint entryIndex = (uint)disks.Count;
				DiskEntry entry = new DiskEntry();
				entry.medium = new BufferPointer(260u);
				disks.Add(entry);
				
				TextBuffer diskPathBuffer = new TextBuffer(diskPath, TextBuffer.LegacyCodePage);
				StringBuffer resolvedBuffer = new StringBuffer(260u);
				StringBuffer mediumBuffer = default(StringBuffer);
				Module.InitStringBuffer(ref mediumBuffer, entry.medium, 0u, 260u);
				if (Module.ResolvePath(ref diskPathBuffer, ref path, ref resolvedBuffer, ref mediumBuffer) == 0) return false;
				if (Module.CheckPath(ref mediumBuffer) == 0) return false;
				entry.parentIndex = parentIndex;
				
				XmlElement child = element.SelectSingleNode("vb:DiffHardDisk", ns) as XmlElement;
				if (child == null) return true;
				return CollectInformation(child, ns, ref path, disks, entryIndex);
			}
			catch (Exception ex) {
				return false;
			}
		}
		
		public class DiskEntry
		{
			public uint parentIndex;
			public BufferPointer medium;
		}
	}
}
