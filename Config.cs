using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;

/// <summary>
/// The profile that OptionsDialog edits, kept in the settings file (config.xml) as one element a
/// field.
/// </summary>
public sealed class Config
{
	public string yourName = string.Empty;
	public string yourTripKey = string.Empty;
	public string yourLanguage = string.Empty;
	public string yourUserSound = string.Empty;
	public string DetailPosition = string.Empty;
	public string yourAvailabelIPAddress = string.Empty;
	public string URL = string.Empty;
	public string MachineID = string.Empty;

	private string fileName;

	/// <summary>
	/// Names the settings file; a relative name is taken from the program's folder.
	/// </summary>
	public void SetConfig(string configFile)
	{
		this.fileName = Path.Combine(Application.StartupPath, configFile);
	}

	/// <summary>
	/// A missing file leaves the fields as they are.
	/// </summary>
	public void ReadConfigFile()
	{
		if (!File.Exists(this.fileName))
		{
			return;
		}
		XElement root = XDocument.Load(this.fileName).Root;
		this.yourName = Read(root, "yourName", this.yourName);
		this.yourTripKey = Read(root, "yourTripKey", this.yourTripKey);
		this.yourLanguage = Read(root, "yourLanguage", this.yourLanguage);
		this.yourUserSound = Read(root, "yourUserSound", this.yourUserSound);
		this.DetailPosition = Read(root, "DetailPosition", this.DetailPosition);
		this.yourAvailabelIPAddress = Read(root, "yourAvailabelIPAddress", this.yourAvailabelIPAddress);
		this.URL = Read(root, "URL", this.URL);
		this.MachineID = Read(root, "MachineID", this.MachineID);
	}

	/// <summary>
	/// Gives the profile this machine's name as its id the first time.
	/// </summary>
	public void SetMachineID()
	{
		if (this.MachineID == string.Empty)
		{
			this.MachineID = Environment.MachineName;
		}
	}

	/// <summary>
	/// Writes the fields into the settings file, keeping its other elements (the command list).
	/// </summary>
	public void SaveProfile()
	{
		XDocument doc = File.Exists(this.fileName) ? XDocument.Load(this.fileName) : new XDocument(new XElement("config"));
		doc.Root.SetElementValue("yourName", this.yourName);
		doc.Root.SetElementValue("yourTripKey", this.yourTripKey);
		doc.Root.SetElementValue("yourLanguage", this.yourLanguage);
		doc.Root.SetElementValue("yourUserSound", this.yourUserSound);
		doc.Root.SetElementValue("DetailPosition", this.DetailPosition);
		doc.Root.SetElementValue("yourAvailabelIPAddress", this.yourAvailabelIPAddress);
		doc.Root.SetElementValue("URL", this.URL);
		doc.Root.SetElementValue("MachineID", this.MachineID);
		doc.Save(this.fileName);
	}

	private static string Read(XElement root, string name, string value)
	{
		XElement element = root.Element(name);
		return element == null ? value : element.Value;
	}
}

/// <summary>
/// Numbered values kept one a line in registry.txt in the folder that is loaded.
/// </summary>
public sealed class Registry
{
	private List<string> values = new List<string>();

	public void Load(string path)
	{
		string file = Path.Combine(path, "registry.txt");
		if (File.Exists(file))
		{
			this.values.AddRange(File.ReadAllLines(file));
		}
	}

	/// <summary>
	/// Value n (1 is the first line), or an empty string when there is none.
	/// </summary>
	public string GetValue(int n)
	{
		return n >= 1 && n <= this.values.Count ? this.values[n - 1] : string.Empty;
	}
}

/// <summary>
/// The command list: the Command elements of the settings file, in order.
/// </summary>
public sealed class Playlist
{
	public List<string> Commands = new List<string>();

	public void ReadCommandList(string configFile)
	{
		string file = Path.Combine(Application.StartupPath, configFile);
		if (!File.Exists(file))
		{
			return;
		}
		foreach (XElement element in XDocument.Load(file).Root.Elements("Command"))
		{
			this.Commands.Add(element.Value);
		}
	}
}
