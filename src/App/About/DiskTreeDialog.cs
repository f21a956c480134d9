/*
 * Shows the disk list from DiskChainLoader as a tree, one node per entry nested under its parent,
 * and reports the chosen entry's list index in SelectedDisk when the user confirms.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Storage;

namespace App.About
{
	internal partial class DiskTreeDialog : Form
	{
		TreeView diskTree;
		
		/// <summary>
		/// Index into the disks list passed to the constructor; it is 0 when OK is pressed with
		/// nothing selected, the same as picking the first entry.
		/// </summary>
		public uint SelectedDisk;
		
		public DiskTreeDialog(List<DiskChainLoader.DiskEntry> disks) {
			try {
				Text = ResourceText.GetText("VbsfdOkTitle");
				Size = new Size(ScaleUnits(31), ScaleUnits(25));
				FormBorderStyle = FormBorderStyle.Sizable;
				StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
				
				diskTree = new TreeView();
				diskTree.Location = new System.Drawing.Point(ScaleUnits(1), ScaleUnits(1));
				diskTree.Size = new System.Drawing.Size(ScaleUnits(28), ScaleUnits(18));
				diskTree.TabIndex = 0;
				// Anchoring on all sides lets the tree grow with the sizable window while the
				// buttons stay pinned to the bottom right.
				diskTree.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
				
				Button okButton = ControlFactory.CreateButton(14, 20, 7, 2, "VbsfdOkButton", 1);
				okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
				okButton.Click += HandleOkButtonClick;
				Button closeButton = ControlFactory.CreateButton(22, 20, 7, 2, "VbsfdCancelButton", 2);
				closeButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
				closeButton.Click += HandleCloseButtonClick;
				
				Controls.Add(diskTree);
				Controls.Add(okButton);
				Controls.Add(closeButton);
				
				AcceptButton = okButton;
				CancelButton = closeButton;
				
				// nodes mirrors the list by index, so a child finds its parent's node at
				// nodes[parentIndex]; this needs every parent to appear before its children, as
				// CollectInformation produces. For example entries {root, diff with parentIndex 0}
				// give one top-level node with one child.
				TreeNode[] nodes = new TreeNode[disks.Count];
				for (int i = 0; i < disks.Count; i++) {
					DiskChainLoader.DiskEntry disk = disks[i];
					TextBuffer pathText = default(TextBuffer);
					NativeString path = BufferPointer.ToSlice(ref disk.medium);
					Module.LoadText(ref pathText, path);
					TreeNode node = new TreeNode();
					node.Text = pathText.GetString();
					// The list index is stored boxed as uint and unboxed in HandleOkButtonClick.
					node.Tag = (uint)i;
					if (disk.parentIndex == uint.MaxValue) {
						diskTree.Nodes.Add(node);
					}
					else {
						nodes[disk.parentIndex].Nodes.Add(node);
					}
					nodes[i] = node;
				}
				
				diskTree.ExpandAll();
			}
			catch {
				Dispose();
				throw;
			}
		}
		
		void HandleOkButtonClick(object sender, EventArgs e) {
			SelectedDisk = diskTree.SelectedNode == null ? 0u : (uint)diskTree.SelectedNode.Tag;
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
