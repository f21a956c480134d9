/*
 * Hosts a sequence of CaptionPanel pages, shows one at a time above a 48-pixel bottom band, and
 * places Back, Next, Finish and Help buttons in that band. Next and Back clicks go through GoNext
 * or GoBack to OnPageChanging, which raises PageChanging with an ItemQueryArgs that handlers may
 * cancel or retarget. SelectPage then hides the old page, sizes and shows the new one, and resets
 * Back and Next before PageChanged is raised. The Finish button's DialogResult follows the current
 * page's DisplayMode and decides whether a click raises Finish or the cancellable Closing event.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace Ui.Panels
{
    #region PageFlags クラス

    /*! \brief Next および Back ボタンでページを切り替えるウィザード コントロールです。
     * 
     * ページは CaptionPanel として登録され、下部に Finish、Next、Back、Help の
     * 各ボタンが表示されます。
     */

    public partial class PageFlags : UserControl
	{
        #region メンバ変数

        /// <summary>
        /// Height kept below the page for the buttons: pages get Height - 48 and OnPaint draws the
        /// separator at that boundary, so a 256-pixel control gives a 208-pixel page.
        /// </summary>
        private const int ButtonAreaHeight = 48;

        /// <summary>
        /// Each offset is measured from the bottom-right corner and applied in OnResize as (Width -
        /// X, Height - Y).
        /// </summary>
        private readonly Point finishButtonOffset;
        private readonly Point nextButtonOffset;
        private readonly Point backButtonOffset;

        /// <summary>
        /// The page now shown; null until a SelectPage call succeeds.
        /// </summary>
        private CaptionPanel currentPage;
        private PageCollection pages;
        private Image headerImage;
        private Image sideImage;
        private Font bodyFont;
        private Font subtitleFont;
        private Font headerFont;
        private Font titleFont;

        /// <summary>
        /// finishButton and nextButton are public fields, so outside code can reach them directly
        /// as well as through the properties below.
        /// </summary>
        public Button finishButton;
        public Button nextButton;
        private Button backButton;
        private Button helpButton;

        private System.ComponentModel.Container components;

        /// <summary>
        /// Backing delegates for the custom event accessors at the end of the class; each On...
        /// method invokes its delegate only when it is non-null.
        /// </summary>
        private ItemQueryHandler pageChanging;
        private PageActivateHandler pageChanged;
        private CancelEventHandler closing;
        private EventHandler finish;
        private EventHandler helpRequested;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        public PageFlags() : base()
        {
            // With the 428-pixel width set in InitializeComponent, Width minus these X offsets
            // gives 344, 260 and 184, the same X positions InitializeComponent assigns.
            this.finishButtonOffset = new Point( 84, 36 ); // 終了ボタンの右下からのオフセット
            this.nextButtonOffset = new Point(168, 36); // ネクストボタンの右下からのオフセット
            this.backButtonOffset = new Point(244, 36); // バックボタンの右下からのオフセット

            // Runs after the offsets are set, because setting Size in InitializeComponent can
            // raise OnResize, which reads them.
            this.InitializeComponent();

            // Double buffering with AllPaintingInWmPaint and UserPaint keeps drawing in OnPaint,
            // and ResizeRedraw repaints the whole control on each resize so the separator follows
            // the bottom edge.
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.SetStyle(ControlStyles.UserPaint, true);

            // The page collection is created last and receives this control.
            pages = new PageCollection(this);
        }

        /// <summary>
        /// インスタンスを破棄します。
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the four buttons and adds them to Controls. Finish starts with DialogResult
        /// Cancel, so until a Finish-mode page is selected its click goes to OnClosing. The help
        /// button is added while no page is current, so OnControlAdded leaves it here without
        /// raising ControlAdded.
        /// </summary>
        private void InitializeComponent()
        {
            this.finishButton = new Button();
            this.nextButton = new Button();
            this.backButton = new Button();
            this.helpButton = new Button();

            this.SuspendLayout();

            // 
            // finishButton
            // 
            this.finishButton.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
            this.finishButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.finishButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.finishButton.Location = new System.Drawing.Point(344, 224);
            this.finishButton.TabIndex = 8;
            this.finishButton.Click += new System.EventHandler(this.FinishButton_Click);

            // 
            // nextButton
            // 
            this.nextButton.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
            this.nextButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.nextButton.Location = new System.Drawing.Point(260, 224);
            this.nextButton.Name = "nextButton";
            this.nextButton.TabIndex = 7;
            this.nextButton.Text = "";
            this.nextButton.Click += new System.EventHandler(this.NextButton_Click);

            // 
            // backButton
            // 
            this.backButton.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
            this.backButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.backButton.Location = new System.Drawing.Point(184, 224);
            this.backButton.TabIndex = 6;
            this.backButton.Click += new System.EventHandler(this.BackButton_Click);

            // 
            // helpButton
            // 
            this.helpButton.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Left));
            this.helpButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.helpButton.Location = new System.Drawing.Point(8, 224);
            this.helpButton.TabIndex = 9;
            this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);

            // 
            // Wizard
            // 
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.finishButton);
            this.Controls.Add(this.nextButton);
            this.Controls.Add(this.backButton);

            this.Size = new System.Drawing.Size(428, 256);

            this.ResumeLayout(false);
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// コントロールを親コンテナにドッキングさせたり
        /// リサイズでどのように振る舞うかを示します。
        /// </summary>
        public DockStyle DockPosition
        {
            get
            {
                return base.Dock;
            }
            set
            {
                base.Dock = value;
            }
        }

        /// <summary>
        /// コレクションオブジェクトを取得します。
        /// </summary>
        public PageCollection Pages
        {
            get
            {
                return this.pages;
            }
        }

        /// <summary>
        /// 選択ページを取得または設定します。
        /// </summary>
        public CaptionPanel CurrentPage
        {
            get
            {
                return this.currentPage;
            }
            set
            {
                // Assigning a page that the collection does not contain is ignored by SelectPage.
                this.SelectPage(value);
            }
        }

        /// <summary>
        /// 選択ページのインデックスを取得または設定します。
        /// </summary>
        internal int CurrentPageIndex
        {
            get
            {
                // Computed on each read from the collection rather than stored.
                return this.pages.IndexOfPage(this.currentPage);
            }
            set
            {
                // With no pages the call is a no-op, because SelectPage(-1) fails its range check
                // and returns.
                if (this.pages.Count == 0)
                {
                    this.SelectPage(-1);
                    return;
                }

                // Accepts -1 through Count - 1. A value of -1 passes here but SelectPage ignores
                // it, leaving the current page unchanged. With 3 pages, 3 or -2 throw while -1
                // does nothing.
                if (value < -1 || value >= this.pages.Count)
                {
                    throw new ArgumentOutOfRangeException();
                }

                this.SelectPage(value);
            }
        }

        /// <summary>
        /// イメージオブジェクトを取得または設定します。
        /// </summary>
        public Image HeaderImage
        {
            get
            {
                return this.headerImage;
            }
            set
            {
                // Repaints only when a different Image reference is assigned; SideImage below
                // follows the same rule.
                if (this.headerImage != value)
                {
                    this.headerImage = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// イメージオブジェクトを取得または設定します。
        /// </summary>
        public Image SideImage
        {
            get
            {
                return this.sideImage;
            }
            set
            {
                if (this.sideImage != value)
                {
                    this.sideImage = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// 本文のフォントを取得または設定します。
        /// </summary>
        public Font BodyFont
        {
            get
            {
                // Unset body and header fonts fall back to the control's own Font.
                if (this.bodyFont == null)
                {
                    return this.Font;
                }

                return this.bodyFont;
            }
            set
            {
                if (this.bodyFont != value)
                {
                    this.bodyFont = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// 本文のフォントが設定されているかどうかを返します。
        /// </summary>
        protected bool ShouldSerializeBodyFont()
        {
            // This and the three methods below follow the WinForms ShouldSerialize convention: a
            // font is persisted only when one was assigned, not when the getter falls back to a
            // default.
            return !(this.bodyFont == null);
        }

        /// <summary>
        /// サブタイトルのフォントを取得または設定します。
        /// </summary>
        public Font SubtitleFont
        {
            get
            {
                if (this.subtitleFont == null)
                {
                    // An unset subtitle font is built from Font at 2 points larger and bold, as a
                    // new Font on every read; an 8.25-point Font gives 10.25-point bold.
                    return new Font(this.Font.FontFamily, this.Font.Size + 2.0f, FontStyle.Bold);
                }

                return this.subtitleFont;
            }
            set
            {
                if (this.subtitleFont != value)
                {
                    this.subtitleFont = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// サブタイトルのフォントが設定されているかどうかを返します。
        /// </summary>
        protected bool ShouldSerializeSubtitleFont()
        {
            return !(this.subtitleFont == null);
        }

        /// <summary>
        /// ヘッダーのフォントを取得または設定します。
        /// </summary>
        public Font HeaderFont
        {
            get
            {
                if (this.headerFont == null)
                {
                    return this.Font;
                }

                return this.headerFont;
            }
            set
            {
                if (this.headerFont != value)
                {
                    this.headerFont = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// ヘッダーのフォントが設定されているかどうかを返します。
        /// </summary>
        protected bool ShouldSerializeHeaderFont()
        {
            return !(this.headerFont == null);
        }

        /// <summary>
        /// タイトルのフォントを取得または設定します。
        /// </summary>
        public Font TitleFont
        {
            get
            {
                if (this.titleFont == null)
                {
                    // Same pattern as SubtitleFont but 10 points larger, so 8.25 points becomes
                    // 18.25-point bold.
                    return new Font(this.Font.FontFamily, this.Font.Size + 10.0f, FontStyle.Bold);
                }

                return this.titleFont;
            }
            set
            {
                if (this.titleFont != value)
                {
                    this.titleFont = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// タイトルのフォントが設定されているかどうかを返します。
        /// </summary>
        protected bool ShouldSerializeTitleFont()
        {
            return !(this.titleFont == null);
        }

        /// <summary>
        /// These Enabled, Visible and Text properties write straight to the buttons. SelectPage
        /// overwrites Next and Back enabled whenever the page changes, so other values must be set
        /// after the page is selected.
        /// </summary>
        public bool NextEnabled
        {
            get
            {
                return this.nextButton.Enabled;
            }
            set
            {
                this.nextButton.Enabled = value;
            }
        }

        public bool BackEnabled
        {
            get
            {
                return this.backButton.Enabled;
            }
            set
            {
                this.backButton.Enabled = value;
            }
        }

        public bool FinishEnabled
        {
            get
            {
                return this.finishButton.Enabled;
            }
            set
            {
                this.finishButton.Enabled = value;
            }
        }

        public bool HelpEnabled
        {
            get
            {
                return this.helpButton.Enabled;
            }
            set
            {
                this.helpButton.Enabled = value;
            }
        }

        public bool HelpVisible
        {
            get
            {
                return this.helpButton.Visible;
            }
            set
            {
                this.helpButton.Visible = value;
            }
        }

        public string NextText
        {
            get
            {
                return this.nextButton.Text;
            }
            set
            {
                this.nextButton.Text = value;
            }
        }

        public string BackText
        {
            get
            {
                return this.backButton.Text;
            }
            set
            {
                this.backButton.Text = value;
            }
        }

        public string FinishText
        {
            get
            {
                return this.finishButton.Text;
            }
            set
            {
                this.finishButton.Text = value;
            }
        }

        public string HelpText
        {
            get
            {
                return this.helpButton.Text;
            }
            set
            {
                this.helpButton.Text = value;
            }
        }

        #endregion

        #region メソッド

        public void GoNext()
        {
            // Targets the next index without a range check. On the last page the target equals
            // Count, which SelectPage ignores, yet PageChanged is still raised with that index.
            this.OnPageChanging(new ItemQueryArgs(CurrentPageIndex, CurrentPageIndex + 1, true));
        }

        public void GoBack()
        {
            // On the first page the target is -1, and OnPageChanging stops before selecting and
            // before raising PageChanged.
            this.OnPageChanging(new ItemQueryArgs(CurrentPageIndex, CurrentPageIndex - 1, false));
        }

        private void SelectPage(int index)
        {
            // Out-of-range indexes, including -1, return without changing the page or the buttons.
            if (index < 0 || index >= this.pages.Count)
            {
                return;
            }

            CaptionPanel page = (CaptionPanel)this.pages[index];
            this.SelectPage(page);
        }

        private void SelectPage(CaptionPanel page)
        {
            // Pages not in the collection are ignored, leaving the current page and buttons as
            // they were.
            if (!this.pages.ContainsPage(page))
            {
                return;
            }

            // The old page is only hidden, not removed, so earlier pages keep their controls and
            // input.
            if (this.currentPage != null)
            {
                this.currentPage.Visible = false;
            }

            this.currentPage = page;

            if (this.currentPage != null)
            {
                // Setting Parent makes the page a child control; Container.Add is reached only if
                // the page is still not contained afterwards.
                this.currentPage.Parent = this;
                if (!this.Contains(this.currentPage))
                {
                    this.Container.Add(this.currentPage);
                }

                // A Finish-mode page turns the Finish button's result into OK, so
                // FinishButton_Click raises Finish; any other mode keeps Cancel and routes clicks
                // to OnClosing.
                if (this.currentPage.Mode == DisplayMode.Finish)
                {
                    this.finishButton.DialogResult = System.Windows.Forms.DialogResult.OK;
                }
                else
                {
                    this.finishButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                }

                // Pages fill the width and stop at the button band, e.g. 428 by 208 on a 428 by
                // 256 control.
                this.currentPage.SetBounds(0, 0, this.Width, this.Height - ButtonAreaHeight);
                this.currentPage.Visible = true;
                this.currentPage.BringToFront();
                this.FocusFirstControl(this.currentPage);
            }

            // Update Back and Next buttons
            if (CurrentPageIndex > 0)
            {
                this.backButton.Enabled = true;
            }
            else
            {
                this.backButton.Enabled = false;
            }

            // With 3 pages, index 0 gives Back off and Next on, and index 1 turns both on. At
            // index 2, Next is off and, outside design mode, Back is off too.
            if (CurrentPageIndex < pages.Count - 1)
            {
                this.nextButton.Enabled = true;
            }
            else
            {
                if (!this.DesignMode)
                {
                    this.backButton.Enabled = false;
                }
                this.nextButton.Enabled = false;
            }

            // Repaints the new page, or the whole control when no page is current.
            if (this.currentPage != null)
            {
                this.currentPage.Invalidate();
            }
            else
            {
                this.Invalidate();
            }
        }

        private void FocusFirstControl(Control parent)
        {
            Control first = null;

            // Searches only direct children that can take focus and keeps the lowest TabIndex. On
            // a tie the earlier child in Controls wins, because the comparison is strict. If no
            // child qualifies, the parent itself takes focus.
            foreach (Control child in parent.Controls)
            {
                if (child.CanFocus)
                {
                    if (first == null || child.TabIndex < first.TabIndex)
                    {
                        first = child;
                    }
                }
            }

            if (first != null)
            {
                first.Focus();
            }
            else
            {
                parent.Focus();
            }
        }

        // Protected Methods
        protected virtual void OnPageChanging(ItemQueryArgs e)
        {
            // Handlers see the args before any change and may set Cancel or change TargetIndex;
            // the same object then goes to PageChanged, so its NewIndex reflects any retarget.
            if (this.pageChanging != null) this.pageChanging(this, e);

            if (e.Cancel)
            {
                return;
            }

            // A target of -1, as from GoBack on the first page, ends the change without selecting
            // or raising PageChanged.
            if (e.TargetIndex == -1)
            {
                return;
            }

            this.SelectPage(e.TargetIndex);

            this.OnPageChanged(e);
        }

        protected virtual void OnPageChanged(PageActivateArgs e)
        {
            if (this.pageChanged != null) this.pageChanged(this, e);
        }


        protected virtual void OnClosing(CancelEventArgs e)
        {
            // Handlers may veto closing through Cancel. The button's Cancel result is applied to
            // the parent form before its Click handler runs, so a veto resets the form's
            // DialogResult to None to keep a modal form open. Otherwise the form is closed.
            if (this.closing != null) this.closing(this, e);

            if (e.Cancel)
            {
                this.ParentForm.DialogResult = System.Windows.Forms.DialogResult.None;
            }
            else
            {
                this.ParentForm.Close();
            }
        }

        protected virtual void OnFinish(EventArgs e)
        {
            // Finish cannot be cancelled: handlers run and then the parent form is closed.
            if (this.finish != null) this.finish(this, e);
            this.ParentForm.Close();
        }

        protected virtual void OnHelp(EventArgs e)
        {
            if (this.helpRequested != null) this.helpRequested(this, e);
        }

        #endregion

        #region イベントハンドラ
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The first page is selected when the control loads; an empty collection leaves no
            // page shown.
            if (pages.Count > 0)
            {
                SelectPage(0);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // Keeps the current page matched to the new size, then moves the right-hand buttons by
            // their offsets; on a 500 by 300 control Next lands at (332, 264). Help keeps its X
            // but uses the Back offset's Y, so all four share one line.
            if (this.currentPage != null)
            {
                this.currentPage.SetBounds(0, 0, this.Width, this.Height - ButtonAreaHeight);
            }

            this.finishButton.Location = new Point(this.Width - this.finishButtonOffset.X, this.Height - this.finishButtonOffset.Y);
            this.nextButton.Location = new Point(this.Width - this.nextButtonOffset.X, this.Height - this.nextButtonOffset.Y);
            this.backButton.Location = new Point(this.Width - this.backButtonOffset.X, this.Height - this.backButtonOffset.Y);

            this.helpButton.Location = new Point(this.helpButton.Location.X, this.Height - this.backButtonOffset.Y);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // The etched line runs along the top of the bottom 48-pixel band; at a height of 256
            // it sits at y = 208.
            Rectangle bounds = this.ClientRectangle;
            bounds.Y = this.Height - ButtonAreaHeight;
            bounds.Height = ButtonAreaHeight;

            ControlPaint.DrawBorder3D(e.Graphics, bounds, Border3DStyle.Etched, Border3DSide.Top);
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            // Controls other than pages and the Finish, Next and Back buttons are moved into the
            // current page, since adding a control to another collection changes its parent. With
            // no current page they stay here, and base.OnControlAdded is not called for them
            // either way.
            if (!(e.Control is CaptionPanel) && e.Control != this.finishButton &&
                e.Control != this.nextButton && e.Control != this.backButton)
            {
                if (currentPage != null)
                {
                    currentPage.Controls.Add(e.Control);
                }
            }
            else
            {
                base.OnControlAdded(e);
            }
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            this.GoNext();
        }

        private void BackButton_Click(object sender, EventArgs e)
        {
            this.GoBack();
        }

        private void FinishButton_Click(object sender, EventArgs e)
        {
            // The DialogResult that SelectPage set picks the path: Cancel asks the Closing
            // handlers, and OK raises Finish.
            if (this.finishButton.DialogResult == System.Windows.Forms.DialogResult.Cancel)
            {
                this.OnClosing(new CancelEventArgs());
            }
            else if (this.finishButton.DialogResult == System.Windows.Forms.DialogResult.OK)
            {
                this.OnFinish(EventArgs.Empty);
            }
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            this.OnHelp(EventArgs.Empty);
        }
        #endregion

        #region パブリックイベント
        // Wizard Public Events
        public event ItemQueryHandler PageChanging
        {
            // Synchronized locks on this instance, so all the add and remove accessors below are
            // serialized against one another.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                pageChanging = (ItemQueryHandler)System.Delegate.Combine(pageChanging, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                pageChanging = (ItemQueryHandler)System.Delegate.Remove(pageChanging, value);
            }
        }

        public event PageActivateHandler PageChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                pageChanged = (PageActivateHandler)System.Delegate.Combine(pageChanged, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                pageChanged = (PageActivateHandler)System.Delegate.Remove(pageChanged, value);
            }
        }

        public event CancelEventHandler Closing
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                closing = (CancelEventHandler)System.Delegate.Combine(closing, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                closing = (CancelEventHandler)System.Delegate.Remove(closing, value);
            }
        }

        public event EventHandler Finish
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                finish = (EventHandler)System.Delegate.Combine(finish, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                finish = (EventHandler)System.Delegate.Remove(finish, value);
            }
        }

        public event EventHandler HelpRequested
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                helpRequested = (EventHandler)System.Delegate.Combine(helpRequested, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                helpRequested = (EventHandler)System.Delegate.Remove(helpRequested, value);
            }
        }
        #endregion

        #region クラス

        #region ItemQueryArgs クラス

        public partial class ItemQueryArgs : PageActivateArgs
        {
            // Internal Variable

            private bool cancel = false;
            /// <summary>
            /// True when built by GoNext and false when built by GoBack.
            /// </summary>
            private bool isForward;


            // Internal Constructor

            internal ItemQueryArgs(int previousIndex, int newIndex, bool isForward) : base(previousIndex, newIndex)
            {
                this.isForward = isForward;
            }


            // Public Properties

            public bool Cancel
            {
                get
                {
                    return this.cancel;
                }

                set
                {
                    this.cancel = value;
                }
            }

            public bool IsForward
            {
                get
                {
                    return this.isForward;
                }

                set
                {
                    this.isForward = value;
                }
            }

            /// <summary>
            /// Writes the base class's protected newIndex, so retargeting in PageChanging also
            /// changes NewIndex.
            /// </summary>
            public int TargetIndex
            {
                get
                {
                    return this.newIndex;
                }

                set
                {
                    this.newIndex = value;
                }
            }
        }

        #endregion

        #region PageActivateArgs クラス

        public class PageActivateArgs : EventArgs
        {
            // Internal Variables

            private int previousIndex;
            /// <summary>
            /// Protected so ItemQueryArgs.TargetIndex can change it; previousIndex has no setter
            /// and keeps its constructed value.
            /// </summary>
            protected int newIndex;


            // Internal Constructor

            internal PageActivateArgs(int previousIndex, int newIndex)
            {
                this.previousIndex = previousIndex;
                this.newIndex = newIndex;
            }


            // Public Properties

            public int PreviousIndex
            {
                get
                {
                    return this.previousIndex;
                }
            }

            public int NewIndex
            {
                get
                {
                    return this.newIndex;
                }
            }
        }

        #endregion

        #endregion

        #region デリゲート
        // Wizard Public Delegates
        public delegate void ItemQueryHandler(object sender, ItemQueryArgs e);
        /// <summary>
        /// PageChanged uses this delegate, but OnPageChanging passes it the same ItemQueryArgs that
        /// went to PageChanging.
        /// </summary>
        public delegate void PageActivateHandler(object sender, PageActivateArgs e);
        #endregion
	}

    #endregion

}
