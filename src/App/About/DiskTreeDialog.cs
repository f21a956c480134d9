using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Storage;

namespace App.About
{
	internal partial class DiskTreeDialog : Form
	{
		TreeView VdiTree;
		
		public uint SelectedDisk;
		
		public DiskTreeDialog(List<DiskChainLoader.DiskEntry> lpVDIQueue) {
			try {
				Text = ResourceText.GetText("VbsfdOkTitle");
				Size = new Size(ScaleUnits(31), ScaleUnits(25));
				FormBorderStyle = FormBorderStyle.Sizable;
				StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
				
				VdiTree = new TreeView();
				VdiTree.Location = new System.Drawing.Point(ScaleUnits(1), ScaleUnits(1));
				VdiTree.Size = new System.Drawing.Size(ScaleUnits(28), ScaleUnits(18));
				VdiTree.TabIndex = 0;
				VdiTree.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
				
				Button OkButton = ControlFactory.CreateButton(14, 20, 7, 2, "VbsfdOkButton", 1);
				OkButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
				OkButton.Click += HandleOkButtonClick;
				Button CloseButton = ControlFactory.CreateButton(22, 20, 7, 2, "VbsfdCancelButton", 2);
				CloseButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
				CloseButton.Click += HandleCloseButtonClick;
				
				Controls.Add(VdiTree);
				Controls.Add(OkButton);
				Controls.Add(CloseButton);
				
				AcceptButton = OkButton;
				CancelButton = CloseButton;
				
				TreeNode[] nodes = new TreeNode[lpVDIQueue.Count];
				for (int i = 0; i < lpVDIQueue.Count; i++) {
					DiskChainLoader.DiskEntry n = lpVDIQueue[i];
					TextBuffer pszVDIPathString = default(TextBuffer);
					NativeString pszVDIPath = BufferPointer.ToSlice(ref n.medium);
					Module.LoadText(ref pszVDIPathString, pszVDIPath);
					TreeNode tn = new TreeNode();
					tn.Text = pszVDIPathString.GetString();
					tn.Tag = (uint)i;
					if (n.parentIndex == uint.MaxValue) {
						VdiTree.Nodes.Add(tn);
					}
					else {
						nodes[n.parentIndex].Nodes.Add(tn);
					}
					nodes[i] = tn;
				}
				
				VdiTree.ExpandAll();
			}
			catch {
				Dispose();
				throw;
			}
		}
		
		void HandleOkButtonClick(object sender, EventArgs e) {
			SelectedDisk = VdiTree.SelectedNode == null ? 0u : (uint)VdiTree.SelectedNode.Tag;
			DialogResult = System.Windows.Forms.DialogResult.OK;
		}
		
		void HandleCloseButtonClick(object sender, EventArgs e) {
			DialogResult = System.Windows.Forms.DialogResult.Cancel;
		}
		
		static int ScaleUnits(int units) {
			return units * 12;
		}
	}
}
