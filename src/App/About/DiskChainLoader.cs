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
		const uint uRegisterLinearLength = 1048576;
		
		public static bool TryLoadDisks(NativeString pDImage, List<DiskEntry> lpVDIQueue) {
			try {
				long i64Length = 0;
				if (Module.GetFileLength(pDImage, ref i64Length) == 0) return false;
				if (i64Length > uRegisterLinearLength) return false;
				TextBuffer path = default(TextBuffer);
				Module.LoadText(ref path, pDImage);
				string pszRegisterPath = path.GetString();
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(pszRegisterPath);
				XmlElement root = doc.DocumentElement;
				XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
				ns.AddNamespace("vb", "http://www.innotek.de/VirtualBox-settings");
				XmlNodeList l = root.SelectNodes("/vb:VirtualBox/vb:Global/vb:DiskRegistry/vb:HardDisks/vb:HardDisk", ns);
				foreach (XmlNode node in l) {
					if (!CollectInformation(node as XmlElement, ns, ref path, lpVDIQueue, uint.MaxValue)) return false;
				}
				return true;
			}
			catch (Exception ex) {
				return false;
			}
		}
		
		static bool CollectInformation(XmlElement n, XmlNamespaceManager ns, ref TextBuffer path, List<DiskEntry> lpVDIQueue, uint Parent) {
			try {
				XmlElement vdi = n.SelectSingleNode("vb:VirtualDiskImage", ns) as XmlElement;
				if (vdi == null) return false;
				string pszVDIPath = vdi.Attributes["filePath"].InnerText;
				if (TextBuffer.PathSeparator == 0) {
					pszVDIPath = pszVDIPath.Replace("/", "\\");
				}
				
				uint iEntryIndex = (uint)lpVDIQueue.Count;
				DiskEntry vm = new DiskEntry();
				vm.medium = new BufferPointer(260u);
				lpVDIQueue.Add(vm);
				
				TextBuffer ccp_path = new TextBuffer(pszVDIPath, TextBuffer.LegacyCodePage);
				StringBuffer strBuf = new StringBuffer(260u);
				StringBuffer vStrBuf = default(StringBuffer);
				Module.InitStringBuffer(ref vStrBuf, vm.medium, 0u, 260u);
				if (Module.ResolvePath(ref ccp_path, ref path, ref strBuf, ref vStrBuf) == 0) return false;
				if (Module.CheckPath(ref vStrBuf) == 0) return false;
				vm.parentIndex = Parent;
				
				XmlElement ddi = n.SelectSingleNode("vb:DiffHardDisk", ns) as XmlElement;
				if (ddi == null) return true;
				return CollectInformation(ddi, ns, ref path, lpVDIQueue, iEntryIndex);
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
