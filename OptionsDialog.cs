/*
 * Shows and edits AppState.Config as a form: the constructor builds the controls and wires the
 * Load and button Click handlers, Load fills and selects the lists from Config and then sets the
 * captions from message group 5, and OK writes every field back to the same Config object before
 * saving it. AppState.Config is the only state shared with the rest of the program, read once on
 * Load and written only on OK. ShowProfile relies on InitializeComponent having run, since every
 * control field is null until then.
 */
using System;
using System.Media;
using System.Net.Sockets;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Options dialog over AppState.Config: Load copies the profile into the controls, OK copies
/// edits back and saves, Cancel changes nothing.
/// </summary>
public sealed class OptionsDialog : System.Windows.Forms.Form
{

	/// <summary>
	/// Dispose releases this container only when it is not null.
	/// </summary>
	private System.ComponentModel.IContainer components;

	private System.Windows.Forms.TextBox textName;

	private System.Windows.Forms.Button buttonOK;

	private System.Windows.Forms.ComboBox comboLanguage;

	private System.Windows.Forms.Label labelDetailPosition;

	private System.Windows.Forms.Label labelTrip;

	private System.Windows.Forms.Label labelName;

	private System.Windows.Forms.TextBox textIPAddress;

	private System.Windows.Forms.Label labelLanguage;

	private System.Windows.Forms.ComboBox comboUseSound;

	private System.Windows.Forms.Label labelIPAddress;

	private System.Windows.Forms.ComboBox comboDetailPosition;

	private System.Windows.Forms.Label labelUseSound;

	private System.Windows.Forms.TextBox textTrip;

	private System.Windows.Forms.Label labelWebURL;

	private System.Windows.Forms.Button buttonCancel;

	private System.Windows.Forms.TextBox textWebURL;

	public OptionsDialog()
	{
		// Must stay first in the constructor, because it creates every control and attaches the
		// Load and Click handlers that the rest of the class depends on.
		InitializeComponent();
	}

	/// <summary>
	/// The lists are filled first, then the captions are replaced by AppState.GetMessage(5, n,
	/// default) for n 1 to 10, with each default used as the fallback text.
	/// </summary>
	private void OptionsDialog_Load(object sender, System.EventArgs e)
	{
		ShowProfile();
        // Replaces the form title "Form1" set by InitializeComponent; the second argument of each
        // call picks the entry within group 5.
        Text = AppState.GetMessage(5, 1, StringTable.GetString(-1990989217));
        buttonOK.Text = AppState.GetMessage(5, 2, StringTable.GetString(-1990989208));
        // This fallback is the same literal InitializeComponent sets, so with no message the
        // Cancel caption stays as designed.
        buttonCancel.Text = AppState.GetMessage(5, 3, "C a n c e l");
        labelName.Text = AppState.GetMessage(5, 4, StringTable.GetString(-1990989187));
        labelLanguage.Text = AppState.GetMessage(5, 5, StringTable.GetString(-1990989194));
        labelTrip.Text = AppState.GetMessage(5, 6, StringTable.GetString(-1990989175));
        labelWebURL.Text = AppState.GetMessage(5, 7, StringTable.GetString(-1990989182));
        labelUseSound.Text = AppState.GetMessage(5, 8, StringTable.GetString(-1990989143));
        labelDetailPosition.Text = AppState.GetMessage(5, 9, StringTable.GetString(-1990989150));
        labelIPAddress.Text = AppState.GetMessage(5, 10, StringTable.GetString(-1990989129));
	}

	/// <summary>
	/// Items must be added before the stored values are selected, since selection looks values up
	/// among the items already present.
	/// </summary>
	private void ShowProfile()
	{
		textName.Text = AppState.Config.yourName;

		// Each of the 195 ids becomes one list entry through StringTable.GetString; the first id
		// is the same one used as the fallback text for the sound list, the type list, the trip
		// field and the URL field.
		int[] languageIds = new int[]
		{
			-1990989116, -1990989093, -1990989083, -1990989061, -1990989047, -1990989025, -1990989038, -1990989004, -1990988988, -1990988966,
			-1990988950, -1990988936, -1990988917, -1990988903, -1990988881, -1990988866, -1990988849, -1990988835, -1990988845, -1990988826,
			-1990988806, -1990986743, -1990986721, -1990986718, -1990986701, -1990986682, -1990986667, -1990986646, -1990986633, -1990986619,
			-1990986598, -1990986581, -1990986562, -1990986551, -1990986514, -1990986525, -1990986505, -1990986485, -1990986472, -1990986450,
			-1990986462, -1990986419, -1990986429, -1990986412, -1990986389, -1990986378, -1990986349, -1990986335, -1990986314, -1990986297,
			-1990986258, -1990986244, -1990986256, -1990986238, -1990986198, -1990986184, -1990986162, -1990986145, -1990986160, -1990986138,
			-1990986123, -1990986103, -1990986084, -1990986094, -1990986080, -1990986060, -1990986037, -1990986023, -1990986007, -1990985988,
			-1990985976, -1990985953, -1990985965, -1990985952, -1990985930, -1990985916, -1990985896, -1990985880, -1990985859, -1990985866,
			-1990985852, -1990985829, -1990985809, -1990985799, -1990985777, -1990985789, -1990985770, -1990985759, -1990985739, -1990987766,
			-1990987746, -1990987731, -1990987744, -1990987723, -1990987704, -1990987682, -1990987668, -1990987678, -1990987658, -1990987646,
			-1990987630, -1990987587, -1990987571, -1990987556, -1990987565, -1990987552, -1990987535, -1990987510, -1990987490, -1990987481,
			-1990987466, -1990987450, -1990987435, -1990987420, -1990987398, -1990987383, -1990987362, -1990987351, -1990987329, -1990987314,
			-1990987300, -1990987310, -1990987290, -1990987270, -1990987259, -1990987243, -1990987223, -1990987201, -1990987214, -1990987195,
			-1990987170, -1990987153, -1990987165, -1990987146, -1990987105, -1990987092, -1990987103, -1990987085, -1990987066, -1990987049,
			-1990987029, -1990987015, -1990986996, -1990987005, -1990986969, -1990986959, -1990986898, -1990986910, -1990986867, -1990986863,
			-1990986846, -1990986832, -1990986809, -1990986794, -1990986781, -1990986765, -1990984704, -1990984687, -1990984641, -1990984627,
			-1990984610, -1990984600, -1990984580, -1990984564, -1990984576, -1990984559, -1990984543, -1990984524, -1990984504, -1990984484,
			-1990984493, -1990984478, -1990984461, -1990984448, -1990984428, -1990984407, -1990984387, -1990984377, -1990984363, -1990984344,
			-1990984331, -1990984312, -1990984318, -1990984303, -1990984280, -1990984258, -1990984244, -1990984250, -1990984239, -1990984217,
			-1990984178, -1990984162, -1990984145, -1990984157, -1990984138
		};
		// Items appear in array order, so reordering the array reorders the list.
		foreach (int id in languageIds)
		{
			// Items are appended without clearing, so a second ShowProfile call on the same form
			// would list every entry twice.
			comboLanguage.Items.Add(StringTable.GetString(id));
		}

		comboUseSound.Items.Add(StringTable.GetString(-1990989116));
		// One decoded entry and then "1" to "99", giving 100 items with the decoded entry at index
		// 0.
		for (int i = 1; i < 100; i++)
		{
			comboUseSound.Items.Add(i.ToString());
		}

		// Three entries; the first is the same decoded text used first in the other lists.
		comboDetailPosition.Items.Add(StringTable.GetString(-1990989116));
		comboDetailPosition.Items.Add(StringTable.GetString(-1990984121));
		comboDetailPosition.Items.Add(StringTable.GetString(-1990984104));

        // The fallback text shown for an empty key is what OK saves back, so opening and accepting
        // the dialog turns an empty key into that text.
        if (AppState.Config.yourTripKey != string.Empty)
        {
            textTrip.Text = AppState.Config.yourTripKey;
        }
        else
        {
            textTrip.Text = StringTable.GetString(-1990989116);
        }

        // Index 0 is selected before the stored value is applied, so each drop-down list shows an
        // entry before that lookup.
        comboLanguage.SelectedIndex = 0;
		comboUseSound.SelectedIndex = 0;
        comboDetailPosition.SelectedIndex = 0;

        // Stored values are item texts saved from each list's Text on OK, so the match is by text;
        // changing an item's text stops saved profiles from matching it.
        ListHelper.ComboBoxSelectString(comboLanguage, AppState.Config.yourLanguage);
		// For example a stored "42" matches the item at index 42, since "1" to "99" sit at indices
		// 1 to 99.
		ListHelper.ComboBoxSelectString(comboUseSound, AppState.Config.yourUserSound);
        ListHelper.ComboBoxSelectString(comboDetailPosition, AppState.Config.DetailPosition);
        // Plain text copies, with no format check on either value.
        textIPAddress.Text = AppState.Config.yourAvailabelIPAddress;
        // The URL gets the same fallback treatment as the trip key, and OK saves that fallback
        // text if it is left unchanged.
        textWebURL.Text = AppState.Config.URL;
        // An empty stored URL shows the same decoded text as the first list entries.
        if (textWebURL.Text == string.Empty)
        {
            textWebURL.Text = StringTable.GetString(-1990989116);
        }
    }

	/// <summary>
	/// All edited values are assigned to Config before SaveProfile is called, and the message
	/// is logged only after the call returns.
	/// </summary>
	private void buttonOK_Click(object sender, System.EventArgs e)
	{
		// Values are copied as typed with no checks, so an empty name or an arbitrary address is
		// saved as is.
		AppState.Config.yourName = textName.Text;
		// With DropDownList style, Text is the selected item's text.
		AppState.Config.yourLanguage = comboLanguage.Text;
		AppState.Config.yourUserSound = comboUseSound.Text;
		AppState.Config.DetailPosition = comboDetailPosition.Text;
        AppState.Config.yourTripKey = textTrip.Text;
        AppState.Config.yourAvailabelIPAddress = textIPAddress.Text;
        AppState.Config.URL = textWebURL.Text;
        // If SaveProfile throws, the assignments above are already in Config, and the logging,
        // DialogResult and Close after it do not run.
        AppState.Config.SaveProfile();
        // Logs entry 11 of message group 5, falling back to the fixed Japanese text meaning the
        // profile was saved.
        AppState.AppendText(5, 11 , "プロファイルを保存しました。" );
        // DialogResult set before Close lets a ShowDialog caller see OK.
        DialogResult = DialogResult.OK;
		Close();
	}

	private void buttonCancel_Click(object sender, System.EventArgs e)
	{
		// Nothing is copied back here, so Config keeps the values it had before the dialog opened.
		DialogResult = DialogResult.Cancel;
		Close();
	}

	protected override void Dispose(bool disposing)
	{
		// Managed parts are released only when disposing is true, and base.Dispose still runs in
		// both cases.
		if(disposing && (components != null))
		{
			components.Dispose();
		}

		base.Dispose(disposing);
	}

	/// <summary>
	/// Tab order runs from 0 to 15, each label then its field from top to bottom, then OK and
	/// Cancel.
	/// </summary>
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsDialog));
		this.textName = new System.Windows.Forms.TextBox();
		this.buttonOK = new System.Windows.Forms.Button();
		this.comboLanguage = new System.Windows.Forms.ComboBox();
		this.labelName = new System.Windows.Forms.Label();
		this.labelLanguage = new System.Windows.Forms.Label();
		this.labelWebURL = new System.Windows.Forms.Label();
		this.textWebURL = new System.Windows.Forms.TextBox();
		this.labelUseSound = new System.Windows.Forms.Label();
		this.comboUseSound = new System.Windows.Forms.ComboBox();
		this.labelDetailPosition = new System.Windows.Forms.Label();
		this.comboDetailPosition = new System.Windows.Forms.ComboBox();
		this.labelIPAddress = new System.Windows.Forms.Label();
		this.textIPAddress = new System.Windows.Forms.TextBox();
		this.labelTrip = new System.Windows.Forms.Label();
		this.buttonCancel = new System.Windows.Forms.Button();
		this.textTrip = new System.Windows.Forms.TextBox();
		this.SuspendLayout();
		this.textName.BackColor = System.Drawing.Color.Black;
		this.textName.Font = new System.Drawing.Font("MS UI Gothic", 20f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
		this.textName.ForeColor = System.Drawing.Color.White;
		this.textName.Location = new System.Drawing.Point(252, 27);
		this.textName.Name = "textName";
		this.textName.Size = new System.Drawing.Size(299, 34);
		this.textName.TabIndex = 1;
		this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		this.buttonOK.Font = new System.Drawing.Font("MS UI Gothic", 20f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
		this.buttonOK.ForeColor = System.Drawing.Color.White;
		this.buttonOK.Location = new System.Drawing.Point(12, 444);
		this.buttonOK.Name = "buttonOK";
		this.buttonOK.Size = new System.Drawing.Size(225, 51);
		this.buttonOK.TabIndex = 14;
		this.buttonOK.Text = "O K";
		this.buttonOK.UseVisualStyleBackColor = true;
		this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
		this.comboLanguage.BackColor = System.Drawing.Color.Black;
		this.comboLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.comboLanguage.Font = new System.Drawing.Font("MS UI Gothic", 20f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
		this.comboLanguage.ForeColor = System.Drawing.Color.White;
		this.comboLanguage.FormattingEnabled = true;
		this.comboLanguage.Location = new System.Drawing.Point(252, 79);
		this.comboLanguage.Name = "comboLanguage";
		this.comboLanguage.Size = new System.Drawing.Size(296, 35);
		this.comboLanguage.TabIndex = 3;
		this.labelName.AutoSize = true;
		this.labelName.Font = new System.Drawing.Font("MS UI Gothic", 20f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
		this.labelName.ForeColor = System.Drawing.Color.White;
		this.labelName.Location = new System.Drawing.Point(25, 27);
		this.labelName.Name = "labelName";
		this.labelName.Size = new System.Drawing.Size(76, 27);
		this.labelName.TabIndex = 0;
		this.labelName.Text = "Name";
		this.labelLanguage.AutoSize = true;
		this.labelLanguage.Font = new System.Drawing.Font("MS UI Gothic", 20f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
		this.labelLanguage.ForeColor = System.Drawing.Color.White;
		this.labelLanguage.Location = new System.Drawing.Point(25, 88);
		this.labelLanguage.Name = "labelLanguage";
		this.labelLanguage.Size = new System.Drawing.Size(89, 27);
		this.labelLanguage.TabIndex = 2;
		this.labelLanguage.Text = "Language";
		this.labelWebURL.AutoSize = true;
		this.labelWebURL.Font = new System.Drawing.Font("MS UI Gothic", 20f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
		this.labelWebURL.ForeColor = System.Drawing.Color.White;
		this.labelWebURL.Location = new System.Drawing.Point(25, 198);
		this.labelWebURL.Name = "labelWebURL";
		this.labelWebURL.Size = new System.Drawing.Size(109, 27);
		this.labelWebURL.TabIndex = 6;
		this.labelWebURL.Text = "Web URL";
		this.textWebURL.BackColor = System.Drawing.Color.Black;
		this.textWebURL.Font = new System.Drawing.Font("MS UI Gothic", 20f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
		this.textWebURL.ForeColor = System.Drawing.Color.White;
		this.textWebURL.Location = new System.Drawing.Point(252, 194);
		this.textWebURL.Name = "textWebURL";
		this.textWebURL.Size = new System.Drawing.Size(400, 34);
		this.textWebURL.TabIndex = 7;
		this.labelUseSound.AutoSize = true;
		this.labelUseSound.Font = new System.Drawing.Font("MS UI Gothic", 20f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
		this.labelUseSound.ForeColor = System.Drawing.Color.White;
		this.labelUseSound.Location = new System.Drawing.Point(25, 260);
		this.labelUseSound.Name = "labelUseSound";
		this.labelUseSound.Size = new System.Drawing.Size(55, 27);
		this.labelUseSound.TabIndex = 8;
		this.labelUseSound.Text = "Sound";
		this.comboUseSound.BackColor = System.Drawing.Color.Black;
		this.comboUseSound.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.comboUseSound.Font = new System.Drawing.Font("MS UI Gothic", 20f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
		this.comboUseSound.ForeColor = System.Drawing.Color.White;
		this.comboUseSound.FormattingEnabled = true;
		this.comboUseSound.Location = new System.Drawing.Point(252, 251);
		this.comboUseSound.Name = "comboUseSound";
		this.comboUseSound.Size = new System.Drawing.Size(296, 35);
		this.comboUseSound.TabIndex = 9;
		this.labelDetailPosition.AutoSize = true;
		this.labelDetailPosition.Font = new System.Drawing.Font("MS UI Gothic", 20f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
		this.labelDetailPosition.ForeColor = System.Drawing.Color.White;
		this.labelDetailPosition.Location = new System.Drawing.Point(25, 315);
		this.labelDetailPosition.Name = "labelDetailPosition";
		this.labelDetailPosition.Size = new System.Drawing.Size(54, 27);
		this.labelDetailPosition.TabIndex = 10;
		this.labelDetailPosition.Text = "Type";
		this.comboDetailPosition.BackColor = System.Drawing.Color.Black;
		this.comboDetailPosition.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.comboDetailPosition.Font = new System.Drawing.Font("MS UI Gothic", 20f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
		this.comboDetailPosition.ForeColor = System.Drawing.Color.White;
		this.comboDetailPosition.FormattingEnabled = true;
		this.comboDetailPosition.Location = new System.Drawing.Point(252, 306);
		this.comboDetailPosition.Name = "comboDetailPosition";
		this.comboDetailPosition.Size = new System.Drawing.Size(296, 35);
		this.comboDetailPosition.TabIndex = 11;
		this.labelIPAddress.AutoSize = true;
		this.labelIPAddress.Font = new System.Drawing.Font("MS UI Gothic", 20f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
		this.labelIPAddress.ForeColor = System.Drawing.Color.White;
		this.labelIPAddress.Location = new System.Drawing.Point(25, 368);
		this.labelIPAddress.Name = "labelIPAddress";
		this.labelIPAddress.Size = new System.Drawing.Size(121, 27);
		this.labelIPAddress.TabIndex = 12;
		this.labelIPAddress.Text = "IP-addr";
		this.textIPAddress.BackColor = System.Drawing.Color.Black;
		this.textIPAddress.Font = new System.Drawing.Font("MS UI Gothic", 20f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
		this.textIPAddress.ForeColor = System.Drawing.Color.White;
		this.textIPAddress.Location = new System.Drawing.Point(252, 364);
		this.textIPAddress.Name = "textIPAddress";
		this.textIPAddress.Size = new System.Drawing.Size(400, 34);
		this.textIPAddress.TabIndex = 13;
		this.labelTrip.AutoSize = true;
		this.labelTrip.Font = new System.Drawing.Font("MS UI Gothic", 20f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
		this.labelTrip.ForeColor = System.Drawing.Color.White;
		this.labelTrip.Location = new System.Drawing.Point(25, 141);
		this.labelTrip.Name = "labelTrip";
		this.labelTrip.Size = new System.Drawing.Size(54, 27);
		this.labelTrip.TabIndex = 4;
		this.labelTrip.Text = "TRIP";
		this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		this.buttonCancel.Font = new System.Drawing.Font("MS UI Gothic", 20f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
		this.buttonCancel.ForeColor = System.Drawing.Color.White;
		this.buttonCancel.Location = new System.Drawing.Point(344, 444);
		this.buttonCancel.Name = "buttonCancel";
		this.buttonCancel.Size = new System.Drawing.Size(226, 51);
		this.buttonCancel.TabIndex = 15;
		this.buttonCancel.Text = "C a n c e l";
		this.buttonCancel.UseVisualStyleBackColor = true;
		this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
		this.textTrip.BackColor = System.Drawing.Color.Black;
		this.textTrip.Font = new System.Drawing.Font("MS UI Gothic", 20f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
		this.textTrip.ForeColor = System.Drawing.Color.White;
		this.textTrip.Location = new System.Drawing.Point(252, 138);
		this.textTrip.Name = "textTrip";
		this.textTrip.Size = new System.Drawing.Size(400, 34);
		this.textTrip.TabIndex = 5;
		this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.BackColor = System.Drawing.Color.Black;
		this.ClientSize = new System.Drawing.Size(686, 507);
		this.Controls.Add(this.labelTrip);
		this.Controls.Add(this.textTrip);
		this.Controls.Add(this.labelIPAddress);
		this.Controls.Add(this.textIPAddress);
		this.Controls.Add(this.labelDetailPosition);
		this.Controls.Add(this.comboDetailPosition);
		this.Controls.Add(this.labelUseSound);
		this.Controls.Add(this.comboUseSound);
		this.Controls.Add(this.labelWebURL);
		this.Controls.Add(this.textWebURL);
		this.Controls.Add(this.labelLanguage);
		this.Controls.Add(this.comboLanguage);
		this.Controls.Add(this.labelName);
		this.Controls.Add(this.textName);
		this.Controls.Add(this.buttonOK);
		this.Controls.Add(this.buttonCancel);
		this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
		this.Name = "OptionsDialog";
		this.Text = "Form1";
		this.Load += new System.EventHandler(this.OptionsDialog_Load);
		this.ResumeLayout(false);
		this.PerformLayout();
	}
}
