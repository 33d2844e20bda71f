namespace Dicom.PrintScp
{
	partial class PrinterSettingsForm
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonOK = new System.Windows.Forms.Button();
			this.labelPrinterType = new System.Windows.Forms.Label();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonPrinterSettings = new System.Windows.Forms.Button();
			this.labelCopyRight = new System.Windows.Forms.Label();
			this.checkBoxPreviewOnly = new System.Windows.Forms.CheckBox();
			this.textBoxAETitle = new System.Windows.Forms.TextBox();
			this.labelAETitle = new System.Windows.Forms.Label();
			this.comboBoxPaperSizes = new System.Windows.Forms.ComboBox();
			this.textBoxPrinterName = new System.Windows.Forms.TextBox();
			this.labelPaperSource = new System.Windows.Forms.Label();
			this.trackBarContrast = new System.Windows.Forms.TrackBar();
			this.numericUpDownContrast = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownBrightness = new System.Windows.Forms.NumericUpDown();
			this.trackBarBrightness = new System.Windows.Forms.TrackBar();
			this.trackBarGamma = new System.Windows.Forms.TrackBar();
			this.labelContrast = new System.Windows.Forms.Label();
			this.labelBrightness = new System.Windows.Forms.Label();
			this.textBoxGamma = new System.Windows.Forms.TextBox();
			this.labelGamma = new System.Windows.Forms.Label();
			this.numericUpDownSharpness = new System.Windows.Forms.NumericUpDown();
			this.trackBarSharpness = new System.Windows.Forms.TrackBar();
			this.textBoxHeader = new System.Windows.Forms.TextBox();
			this.labelHeaderPrinter = new System.Windows.Forms.Label();
			this.groupBoxPrintParam = new System.Windows.Forms.GroupBox();
			this.labelHue = new System.Windows.Forms.Label();
			this.labelSharpness = new System.Windows.Forms.Label();
			this.buttonProfile = new System.Windows.Forms.Button();
			this.textBoxProfilePath = new System.Windows.Forms.TextBox();
			this.comboBoxColorAuto = new System.Windows.Forms.ComboBox();
			this.labelColorAuto = new System.Windows.Forms.Label();
			this.comboBoxBorder = new System.Windows.Forms.ComboBox();
			this.labelBorder = new System.Windows.Forms.Label();
			this.trackBarHue = new System.Windows.Forms.TrackBar();
			this.numericUpDownHue = new System.Windows.Forms.NumericUpDown();
			this.comboBoxEmpty = new System.Windows.Forms.ComboBox();
			this.labelEmpty = new System.Windows.Forms.Label();
			this.comboBoxReportType = new System.Windows.Forms.ComboBox();
			this.labelReportType = new System.Windows.Forms.Label();
			this.buttonReportLogo = new System.Windows.Forms.Button();
			this.textBoxLogoHeaderPath = new System.Windows.Forms.TextBox();
			this.groupBoxReport = new System.Windows.Forms.GroupBox();
			this.buttonReportGenerate = new System.Windows.Forms.Button();
			this.textBoxReportLogoFooterPath = new System.Windows.Forms.TextBox();
			((System.ComponentModel.ISupportInitialize)(this.trackBarContrast)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownContrast)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownBrightness)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarBrightness)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarGamma)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownSharpness)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarSharpness)).BeginInit();
			this.groupBoxPrintParam.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.trackBarHue)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownHue)).BeginInit();
			this.groupBoxReport.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(516, 367);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 3;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// labelPrinterType
			// 
			this.labelPrinterType.AutoSize = true;
			this.labelPrinterType.Location = new System.Drawing.Point(56, 57);
			this.labelPrinterType.Name = "labelPrinterType";
			this.labelPrinterType.Size = new System.Drawing.Size(40, 13);
			this.labelPrinterType.TabIndex = 2;
			this.labelPrinterType.Text = "Printer Type:";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(597, 367);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// buttonPrinterSettings
			// 
			this.buttonPrinterSettings.Location = new System.Drawing.Point(336, 53);
			this.buttonPrinterSettings.Name = "buttonPrinterSettings";
			this.buttonPrinterSettings.Size = new System.Drawing.Size(55, 22);
			this.buttonPrinterSettings.TabIndex = 13;
			this.buttonPrinterSettings.Text = "Select Printer";
			this.buttonPrinterSettings.UseVisualStyleBackColor = true;
			this.buttonPrinterSettings.Click += new System.EventHandler(this.buttonPrinterSettings_Click);
			// 
			// labelCopyRight
			// 
			this.labelCopyRight.AutoSize = true;
			this.labelCopyRight.Location = new System.Drawing.Point(601, 4);
			this.labelCopyRight.Name = "labelCopyRight";
			this.labelCopyRight.Size = new System.Drawing.Size(71, 13);
			this.labelCopyRight.TabIndex = 39;
			this.labelCopyRight.Text = "vendor.example";
			// 
			// checkBoxPreviewOnly
			// 
			this.checkBoxPreviewOnly.AutoSize = true;
			this.checkBoxPreviewOnly.Location = new System.Drawing.Point(102, 128);
			this.checkBoxPreviewOnly.Name = "checkBoxPreviewOnly";
			this.checkBoxPreviewOnly.Size = new System.Drawing.Size(88, 17);
			this.checkBoxPreviewOnly.TabIndex = 2;
			this.checkBoxPreviewOnly.Text = "Preview Only";
			this.checkBoxPreviewOnly.UseVisualStyleBackColor = true;
			this.checkBoxPreviewOnly.CheckedChanged += new System.EventHandler(this.checkBoxPreviewOnly_CheckedChanged);
			// 
			// textBoxAETitle
			// 
			this.textBoxAETitle.Location = new System.Drawing.Point(102, 21);
			this.textBoxAETitle.MaxLength = 16;
			this.textBoxAETitle.Name = "textBoxAETitle";
			this.textBoxAETitle.Size = new System.Drawing.Size(228, 20);
			this.textBoxAETitle.TabIndex = 0;
			this.textBoxAETitle.TextChanged += new System.EventHandler(this.textBoxAETitle_TextChanged);
			// 
			// labelAETitle
			// 
			this.labelAETitle.AutoSize = true;
			this.labelAETitle.Location = new System.Drawing.Point(49, 24);
			this.labelAETitle.Name = "labelAETitle";
			this.labelAETitle.Size = new System.Drawing.Size(47, 13);
			this.labelAETitle.TabIndex = 9;
			this.labelAETitle.Text = "AE Title:";
			// 
			// comboBoxPaperSizes
			// 
			this.comboBoxPaperSizes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxPaperSizes.FormattingEnabled = true;
			this.comboBoxPaperSizes.Location = new System.Drawing.Point(102, 88);
			this.comboBoxPaperSizes.Name = "comboBoxPaperSizes";
			this.comboBoxPaperSizes.Size = new System.Drawing.Size(228, 21);
			this.comboBoxPaperSizes.TabIndex = 11;
			this.comboBoxPaperSizes.SelectedIndexChanged += new System.EventHandler(this.comboBoxPaperSizes_SelectedIndexChanged);
			// 
			// textBoxPrinterName
			// 
			this.textBoxPrinterName.Location = new System.Drawing.Point(102, 54);
			this.textBoxPrinterName.Name = "textBoxPrinterName";
			this.textBoxPrinterName.ReadOnly = true;
			this.textBoxPrinterName.Size = new System.Drawing.Size(228, 20);
			this.textBoxPrinterName.TabIndex = 12;
			// 
			// labelPaperSource
			// 
			this.labelPaperSource.AutoSize = true;
			this.labelPaperSource.Location = new System.Drawing.Point(65, 91);
			this.labelPaperSource.Name = "labelPaperSource";
			this.labelPaperSource.Size = new System.Drawing.Size(31, 13);
			this.labelPaperSource.TabIndex = 6;
			this.labelPaperSource.Text = "Paper:";
			// 
			// trackBarContrast
			// 
			this.trackBarContrast.Cursor = System.Windows.Forms.Cursors.Default;
			this.trackBarContrast.Location = new System.Drawing.Point(77, 10);
			this.trackBarContrast.Minimum = -10;
			this.trackBarContrast.Name = "trackBarContrast";
			this.trackBarContrast.Size = new System.Drawing.Size(139, 45);
			this.trackBarContrast.TabIndex = 14;
			this.trackBarContrast.Scroll += new System.EventHandler(this.trackBarContrast_Scroll);
			// 
			// numericUpDownContrast
			// 
			this.numericUpDownContrast.Location = new System.Drawing.Point(218, 13);
			this.numericUpDownContrast.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.numericUpDownContrast.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            -2147483648});
			this.numericUpDownContrast.Name = "numericUpDownContrast";
			this.numericUpDownContrast.Size = new System.Drawing.Size(45, 20);
			this.numericUpDownContrast.TabIndex = 16;
			this.numericUpDownContrast.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.numericUpDownContrast.ValueChanged += new System.EventHandler(this.numericUpDownContrast_ValueChanged);
			// 
			// numericUpDownBrightness
			// 
			this.numericUpDownBrightness.Location = new System.Drawing.Point(218, 39);
			this.numericUpDownBrightness.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.numericUpDownBrightness.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            -2147483648});
			this.numericUpDownBrightness.Name = "numericUpDownBrightness";
			this.numericUpDownBrightness.Size = new System.Drawing.Size(45, 20);
			this.numericUpDownBrightness.TabIndex = 18;
			this.numericUpDownBrightness.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.numericUpDownBrightness.ValueChanged += new System.EventHandler(this.numericUpDownBrightness_ValueChanged);
			// 
			// trackBarBrightness
			// 
			this.trackBarBrightness.Cursor = System.Windows.Forms.Cursors.Default;
			this.trackBarBrightness.Location = new System.Drawing.Point(77, 36);
			this.trackBarBrightness.Minimum = -10;
			this.trackBarBrightness.Name = "trackBarBrightness";
			this.trackBarBrightness.Size = new System.Drawing.Size(139, 45);
			this.trackBarBrightness.TabIndex = 17;
			this.trackBarBrightness.Scroll += new System.EventHandler(this.trackBarBrightness_Scroll);
			// 
			// trackBarGamma
			// 
			this.trackBarGamma.Cursor = System.Windows.Forms.Cursors.Default;
			this.trackBarGamma.Location = new System.Drawing.Point(77, 63);
			this.trackBarGamma.Maximum = 300;
			this.trackBarGamma.Name = "trackBarGamma";
			this.trackBarGamma.Size = new System.Drawing.Size(139, 45);
			this.trackBarGamma.TabIndex = 19;
			this.trackBarGamma.Value = 100;
			this.trackBarGamma.Scroll += new System.EventHandler(this.trackBarGamma_Scroll);
			// 
			// labelContrast
			// 
			this.labelContrast.AutoSize = true;
			this.labelContrast.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelContrast.Location = new System.Drawing.Point(25, 21);
			this.labelContrast.Name = "labelContrast";
			this.labelContrast.Size = new System.Drawing.Size(49, 13);
			this.labelContrast.TabIndex = 21;
			this.labelContrast.Text = "Contrast";
			this.labelContrast.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// labelBrightness
			// 
			this.labelBrightness.AutoSize = true;
			this.labelBrightness.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelBrightness.Location = new System.Drawing.Point(15, 47);
			this.labelBrightness.Name = "labelBrightness";
			this.labelBrightness.Size = new System.Drawing.Size(59, 13);
			this.labelBrightness.TabIndex = 22;
			this.labelBrightness.Text = "Brightness";
			this.labelBrightness.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBoxGamma
			// 
			this.textBoxGamma.Location = new System.Drawing.Point(218, 66);
			this.textBoxGamma.Name = "textBoxGamma";
			this.textBoxGamma.Size = new System.Drawing.Size(45, 20);
			this.textBoxGamma.TabIndex = 24;
			this.textBoxGamma.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.textBoxGamma.Text = "1.20";
			this.textBoxGamma.TextChanged += new System.EventHandler(this.textBoxGamma_TextChanged);
			// 
			// labelGamma
			// 
			this.labelGamma.AutoSize = true;
			this.labelGamma.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelGamma.Location = new System.Drawing.Point(28, 69);
			this.labelGamma.Name = "labelGamma";
			this.labelGamma.Size = new System.Drawing.Size(46, 13);
			this.labelGamma.TabIndex = 23;
			this.labelGamma.Text = "Gamma(-2):";
			this.labelGamma.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// numericUpDownSharpness
			// 
			this.numericUpDownSharpness.Location = new System.Drawing.Point(218, 123);
			this.numericUpDownSharpness.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numericUpDownSharpness.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            -2147483648});
			this.numericUpDownSharpness.Name = "numericUpDownSharpness";
			this.numericUpDownSharpness.Size = new System.Drawing.Size(45, 20);
			this.numericUpDownSharpness.TabIndex = 26;
			this.numericUpDownSharpness.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.numericUpDownSharpness.ValueChanged += new System.EventHandler(this.numericUpDownSharpness_ValueChanged);
			// 
			// trackBarSharpness
			// 
			this.trackBarSharpness.Cursor = System.Windows.Forms.Cursors.Default;
			this.trackBarSharpness.Location = new System.Drawing.Point(77, 117);
			this.trackBarSharpness.Maximum = 6;
			this.trackBarSharpness.Name = "trackBarSharpness";
			this.trackBarSharpness.Size = new System.Drawing.Size(139, 45);
			this.trackBarSharpness.TabIndex = 25;
			this.trackBarSharpness.Scroll += new System.EventHandler(this.trackBarSharpness_Scroll);
			// 
			// textBoxHeader
			// 
			this.textBoxHeader.Location = new System.Drawing.Point(196, 19);
			this.textBoxHeader.Name = "textBoxHeader";
			this.textBoxHeader.Size = new System.Drawing.Size(452, 20);
			this.textBoxHeader.TabIndex = 28;
			this.textBoxHeader.TextChanged += new System.EventHandler(this.textBoxHeader_TextChanged);
			// 
			// labelHeaderPrinter
			// 
			this.labelHeaderPrinter.AutoSize = true;
			this.labelHeaderPrinter.Location = new System.Drawing.Point(145, 22);
			this.labelHeaderPrinter.Name = "labelHeaderPrinter";
			this.labelHeaderPrinter.Size = new System.Drawing.Size(45, 13);
			this.labelHeaderPrinter.TabIndex = 29;
			this.labelHeaderPrinter.Text = "Header:";
			// 
			// groupBoxPrintParam
			// 
			this.groupBoxPrintParam.Controls.Add(this.labelHue);
			this.groupBoxPrintParam.Controls.Add(this.trackBarHue);
			this.groupBoxPrintParam.Controls.Add(this.numericUpDownHue);
			this.groupBoxPrintParam.Controls.Add(this.labelSharpness);
			this.groupBoxPrintParam.Controls.Add(this.numericUpDownSharpness);
			this.groupBoxPrintParam.Controls.Add(this.trackBarSharpness);
			this.groupBoxPrintParam.Controls.Add(this.textBoxGamma);
			this.groupBoxPrintParam.Controls.Add(this.trackBarGamma);
			this.groupBoxPrintParam.Controls.Add(this.numericUpDownBrightness);
			this.groupBoxPrintParam.Controls.Add(this.trackBarBrightness);
			this.groupBoxPrintParam.Controls.Add(this.labelGamma);
			this.groupBoxPrintParam.Controls.Add(this.labelContrast);
			this.groupBoxPrintParam.Controls.Add(this.numericUpDownContrast);
			this.groupBoxPrintParam.Controls.Add(this.trackBarContrast);
			this.groupBoxPrintParam.Controls.Add(this.labelBrightness);
			this.groupBoxPrintParam.Location = new System.Drawing.Point(397, 12);
			this.groupBoxPrintParam.Name = "groupBoxPrintParam";
			this.groupBoxPrintParam.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.groupBoxPrintParam.Size = new System.Drawing.Size(275, 165);
			this.groupBoxPrintParam.TabIndex = 33;
			this.groupBoxPrintParam.TabStop = false;
			// 
			// labelHue
			// 
			this.labelHue.AutoSize = true;
			this.labelHue.Location = new System.Drawing.Point(13, 96);
			this.labelHue.Name = "labelHue";
			this.labelHue.Size = new System.Drawing.Size(58, 13);
			this.labelHue.TabIndex = 29;
			this.labelHue.Text = "Hue:";
			// 
			// labelSharpness
			// 
			this.labelSharpness.AutoSize = true;
			this.labelSharpness.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelSharpness.Location = new System.Drawing.Point(15, 125);
			this.labelSharpness.Name = "labelSharpness";
			this.labelSharpness.Size = new System.Drawing.Size(60, 13);
			this.labelSharpness.TabIndex = 27;
			this.labelSharpness.Text = "Sharpness:";
			this.labelSharpness.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// buttonProfile
			// 
			this.buttonProfile.AccessibleName = "";
			this.buttonProfile.Location = new System.Drawing.Point(102, 189);
			this.buttonProfile.Name = "buttonProfile";
			this.buttonProfile.Size = new System.Drawing.Size(195, 23);
			this.buttonProfile.TabIndex = 40;
			this.buttonProfile.Text = ". . .";
			this.buttonProfile.UseVisualStyleBackColor = true;
			this.buttonProfile.Click += new System.EventHandler(this.buttonProfile_Click);
			// 
			// textBoxProfilePath
			// 
			this.textBoxProfilePath.Location = new System.Drawing.Point(303, 189);
			this.textBoxProfilePath.Name = "textBoxProfilePath";
			this.textBoxProfilePath.Size = new System.Drawing.Size(357, 20);
			this.textBoxProfilePath.TabIndex = 41;
			this.textBoxProfilePath.TextChanged += new System.EventHandler(this.textBoxProfilePath_TextChanged);
			// 
			// comboBoxColorAuto
			// 
			this.comboBoxColorAuto.FormattingEnabled = true;
			this.comboBoxColorAuto.Items.AddRange(new object[] {
            "Manual",
            "Color Auto",
            "Mode 1"});
			this.comboBoxColorAuto.Location = new System.Drawing.Point(303, 126);
			this.comboBoxColorAuto.Name = "comboBoxColorAuto";
			this.comboBoxColorAuto.Size = new System.Drawing.Size(88, 21);
			this.comboBoxColorAuto.TabIndex = 42;
			this.comboBoxColorAuto.Text = "Manual";
			this.comboBoxColorAuto.SelectedIndexChanged += new System.EventHandler(this.comboBoxColorAuto_SelectedIndexChanged);
			// 
			// labelColorAuto
			// 
			this.labelColorAuto.AutoSize = true;
			this.labelColorAuto.Location = new System.Drawing.Point(227, 129);
			this.labelColorAuto.Name = "labelColorAuto";
			this.labelColorAuto.Size = new System.Drawing.Size(70, 13);
			this.labelColorAuto.TabIndex = 43;
			this.labelColorAuto.Text = "Auto Color:";
			// 
			// comboBoxBorder
			// 
			this.comboBoxBorder.FormattingEnabled = true;
			this.comboBoxBorder.Items.AddRange(new object[] {
            "None",
            "White",
            "Gray"});
			this.comboBoxBorder.Location = new System.Drawing.Point(303, 156);
			this.comboBoxBorder.Name = "comboBoxBorder";
			this.comboBoxBorder.Size = new System.Drawing.Size(88, 21);
			this.comboBoxBorder.TabIndex = 44;
			this.comboBoxBorder.Text = "None";
			this.comboBoxBorder.SelectedIndexChanged += new System.EventHandler(this.comboBoxBorder_SelectedIndexChanged);
			// 
			// labelBorder
			// 
			this.labelBorder.AutoSize = true;
			this.labelBorder.Location = new System.Drawing.Point(218, 159);
			this.labelBorder.Name = "labelBorder";
			this.labelBorder.Size = new System.Drawing.Size(79, 13);
			this.labelBorder.TabIndex = 45;
			this.labelBorder.Text = "Border";
			// 
			// trackBarHue
			// 
			this.trackBarHue.Location = new System.Drawing.Point(80, 90);
			this.trackBarHue.Maximum = 100;
			this.trackBarHue.Minimum = -100;
			this.trackBarHue.Name = "hueTrackBar";
			this.trackBarHue.Size = new System.Drawing.Size(132, 45);
			this.trackBarHue.TabIndex = 28;
			this.trackBarHue.Scroll += new System.EventHandler(this.trackBarHue_Scroll);
			// 
			// numericUpDownHue
			// 
			this.numericUpDownHue.Location = new System.Drawing.Point(218, 94);
			this.numericUpDownHue.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
			this.numericUpDownHue.Name = "numericUpDownHue";
			this.numericUpDownHue.Size = new System.Drawing.Size(45, 20);
			this.numericUpDownHue.TabIndex = 30;
			this.numericUpDownHue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.numericUpDownHue.ValueChanged += new System.EventHandler(this.numericUpDownHue_ValueChanged);
			// 
			// comboBoxEmpty
			// 
			this.comboBoxEmpty.FormattingEnabled = true;
			this.comboBoxEmpty.Items.AddRange(new object[] {
            "White",
            "Black"});
			this.comboBoxEmpty.Location = new System.Drawing.Point(102, 156);
			this.comboBoxEmpty.Name = "comboBoxEmpty";
			this.comboBoxEmpty.Size = new System.Drawing.Size(72, 21);
			this.comboBoxEmpty.TabIndex = 46;
			this.comboBoxEmpty.Text = "White";
			this.comboBoxEmpty.SelectedIndexChanged += new System.EventHandler(this.comboBoxEmpty_SelectedIndexChanged);
			// 
			// labelEmpty
			// 
			this.labelEmpty.AutoSize = true;
			this.labelEmpty.Location = new System.Drawing.Point(31, 159);
			this.labelEmpty.Name = "labelEmpty";
			this.labelEmpty.Size = new System.Drawing.Size(68, 13);
			this.labelEmpty.TabIndex = 47;
			this.labelEmpty.Text = "Empty Color:";
			// 
			// comboBoxReportType
			// 
			this.comboBoxReportType.FormattingEnabled = true;
            this.comboBoxReportType.Items.AddRange(new object[] {
            "Use Header Logo",
            "Use Report Logo"});
			this.comboBoxReportType.Location = new System.Drawing.Point(83, 19);
			this.comboBoxReportType.Name = "comboBoxReportType";
			this.comboBoxReportType.Size = new System.Drawing.Size(47, 21);
			this.comboBoxReportType.TabIndex = 48;
			this.comboBoxReportType.Text = "Use Header Logo";
			this.comboBoxReportType.SelectedIndexChanged += new System.EventHandler(this.comboBoxReportType_SelectedIndexChanged);
			// 
			// labelReportType
			// 
			this.labelReportType.AutoSize = true;
			this.labelReportType.Location = new System.Drawing.Point(9, 22);
			this.labelReportType.Name = "labelReportType";
			this.labelReportType.Size = new System.Drawing.Size(68, 13);
			this.labelReportType.TabIndex = 49;
			this.labelReportType.Text = "Report Type";
			// 
			// buttonReportLogo
			// 
			this.buttonReportLogo.Location = new System.Drawing.Point(90, 54);
			this.buttonReportLogo.Name = "buttonReportLogo";
			this.buttonReportLogo.Size = new System.Drawing.Size(195, 23);
			this.buttonReportLogo.TabIndex = 52;
			this.buttonReportLogo.Text = "Select Logo";
			this.buttonReportLogo.UseVisualStyleBackColor = true;
			this.buttonReportLogo.Click += new System.EventHandler(this.buttonReportLogo_Click);
			// 
			// textBoxLogoHeaderPath
			// 
			this.textBoxLogoHeaderPath.Location = new System.Drawing.Point(291, 56);
			this.textBoxLogoHeaderPath.Name = "textBoxLogoHeaderPath";
			this.textBoxLogoHeaderPath.Size = new System.Drawing.Size(357, 20);
			this.textBoxLogoHeaderPath.TabIndex = 53;
			this.textBoxLogoHeaderPath.TextChanged += new System.EventHandler(this.textBoxLogoHeaderPath_TextChanged);
			// 
			// groupBoxReport
			// 
			this.groupBoxReport.Controls.Add(this.comboBoxReportType);
			this.groupBoxReport.Controls.Add(this.textBoxLogoHeaderPath);
			this.groupBoxReport.Controls.Add(this.labelReportType);
			this.groupBoxReport.Controls.Add(this.textBoxHeader);
			this.groupBoxReport.Controls.Add(this.buttonReportLogo);
			this.groupBoxReport.Controls.Add(this.buttonReportGenerate);
			this.groupBoxReport.Controls.Add(this.labelHeaderPrinter);
			this.groupBoxReport.Controls.Add(this.textBoxReportLogoFooterPath);
			this.groupBoxReport.Location = new System.Drawing.Point(12, 225);
			this.groupBoxReport.Name = "groupBoxReport";
			this.groupBoxReport.Size = new System.Drawing.Size(660, 126);
			this.groupBoxReport.TabIndex = 54;
			this.groupBoxReport.TabStop = false;
			this.groupBoxReport.Text = "Report";
			// 
			// buttonReportGenerate
			// 
			this.buttonReportGenerate.Location = new System.Drawing.Point(90, 95);
			this.buttonReportGenerate.Name = "buttonReportGenerate";
			this.buttonReportGenerate.Size = new System.Drawing.Size(195, 23);
			this.buttonReportGenerate.TabIndex = 52;
			this.buttonReportGenerate.Text = "Generate Report To PDF";
			this.buttonReportGenerate.UseVisualStyleBackColor = true;
			this.buttonReportGenerate.Click += new System.EventHandler(this.buttonReportHeaderGenerate_Click);
			// 
			// textBoxReportLogoFooterPath
			// 
			this.textBoxReportLogoFooterPath.Location = new System.Drawing.Point(291, 95);
			this.textBoxReportLogoFooterPath.Name = "textBoxReportLogoFooterPath";
			this.textBoxReportLogoFooterPath.Size = new System.Drawing.Size(357, 20);
			this.textBoxReportLogoFooterPath.TabIndex = 53;
			this.textBoxReportLogoFooterPath.TextChanged += new System.EventHandler(this.textBoxLogoFooterPath_TextChanged);
			// 
			// PrinterSettingsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(684, 403);
			this.Controls.Add(this.buttonProfile);
			this.Controls.Add(this.textBoxProfilePath);
			this.Controls.Add(this.comboBoxColorAuto);
			this.Controls.Add(this.labelColorAuto);
			this.Controls.Add(this.comboBoxBorder);
			this.Controls.Add(this.labelBorder);
			this.Controls.Add(this.labelEmpty);
			this.Controls.Add(this.comboBoxEmpty);
			this.Controls.Add(this.labelCopyRight);
			this.Controls.Add(this.textBoxPrinterName);
			this.Controls.Add(this.comboBoxPaperSizes);
			this.Controls.Add(this.labelPaperSource);
			this.Controls.Add(this.textBoxAETitle);
			this.Controls.Add(this.labelPrinterType);
			this.Controls.Add(this.checkBoxPreviewOnly);
			this.Controls.Add(this.groupBoxPrintParam);
			this.Controls.Add(this.labelAETitle);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonPrinterSettings);
			this.Controls.Add(this.groupBoxReport);
			this.Controls.Add(this.buttonOK);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "PrintScp";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Printer Settings";
			((System.ComponentModel.ISupportInitialize)(this.trackBarContrast)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownContrast)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownBrightness)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarBrightness)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarGamma)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownSharpness)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarSharpness)).EndInit();
			this.groupBoxPrintParam.ResumeLayout(false);
			this.groupBoxPrintParam.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.trackBarHue)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownHue)).EndInit();
			this.groupBoxReport.ResumeLayout(false);
			this.groupBoxReport.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Label labelPrinterType;
		private System.Windows.Forms.ComboBox comboBoxFooterType;
		private System.Windows.Forms.TextBox textBoxLogoPath;
		private System.Windows.Forms.Button buttonLogoPath;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonPrinterSettings;
		private System.Windows.Forms.Label labelCopyRight;
		private System.Windows.Forms.CheckBox checkBoxPreviewOnly;
		private System.Windows.Forms.TextBox textBoxAETitle;
		private System.Windows.Forms.Label labelAETitle;
		private System.Windows.Forms.ComboBox comboBoxPaperSizes;
		private System.Windows.Forms.TextBox textBoxPrinterName;
		private System.Windows.Forms.Label labelPaperSource;
		private System.Windows.Forms.TrackBar trackBarContrast;
		private System.Windows.Forms.NumericUpDown numericUpDownContrast;
		private System.Windows.Forms.NumericUpDown numericUpDownBrightness;
		private System.Windows.Forms.TrackBar trackBarBrightness;
		private System.Windows.Forms.TrackBar trackBarGamma;
		private System.Windows.Forms.Label labelContrast;
		private System.Windows.Forms.Label labelBrightness;
		private System.Windows.Forms.TextBox textBoxGamma;
		private System.Windows.Forms.Label labelGamma;
		private System.Windows.Forms.NumericUpDown numericUpDownSharpness;
		private System.Windows.Forms.TrackBar trackBarSharpness;
		private System.Windows.Forms.TextBox textBoxHeader;
		private System.Windows.Forms.Label labelHeaderPrinter;
		private System.Windows.Forms.GroupBox groupBoxPrintParam;
		private System.Windows.Forms.Label labelSharpness;
		private System.Windows.Forms.Label labelHue;
		private System.Windows.Forms.TrackBar trackBarHue;
		private System.Windows.Forms.NumericUpDown numericUpDownHue;
		private System.Windows.Forms.Button buttonProfile;
		private System.Windows.Forms.TextBox textBoxProfilePath;
		private System.Windows.Forms.ComboBox comboBoxColorAuto;
		private System.Windows.Forms.Label labelColorAuto;
		private System.Windows.Forms.ComboBox comboBoxBorder;
		private System.Windows.Forms.Label labelBorder;
		private System.Windows.Forms.ComboBox comboBoxEmpty;
		private System.Windows.Forms.Label labelEmpty;
		private System.Windows.Forms.ComboBox comboBoxReportType;
		private System.Windows.Forms.Label labelReportType;
		private System.Windows.Forms.Button buttonReportLogo;
		private System.Windows.Forms.TextBox textBoxLogoHeaderPath;
		private System.Windows.Forms.GroupBox groupBoxReport;
		private System.Windows.Forms.Button buttonReportGenerate;
		private System.Windows.Forms.TextBox textBoxReportLogoFooterPath;
	}
}
