using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// A course as the level data gives it: its settings and its control points.
/// </summary>
public sealed class LevelData
{
	public LevelSettings Settings = new LevelSettings();
	public List<SegmentInfo> Points = new List<SegmentInfo>();
}

/// <summary>
/// A course's settings: the laps of a looped course, or 0 for an open one run start to finish.
/// </summary>
public sealed class LevelSettings
{
	public int LapCount;
}

/// <summary>
/// The courses by level and size, read from courses.txt beside the program. A line holds the
/// level, the size and the laps, then the control points as x,y,bands,tile,stop.
/// </summary>
public sealed partial class CourseCatalog
{
	public static readonly CourseCatalog Current = new CourseCatalog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "courses.txt"));

	private readonly Dictionary<int, string[]> courses = new Dictionary<int, string[]>();
	private string[] selected;

	private CourseCatalog(string path)
	{
		foreach (string line in File.ReadAllLines(path))
		{
			string[] fields = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (fields.Length > 0 && !fields[0].StartsWith("#"))
			{
				courses[Key(int.Parse(fields[0]), int.Parse(fields[1]))] = fields;
			}
		}
	}

	private static int Key(int level, int size)
	{
		return level * 1000 + size;
	}

	public bool Exists(int level, int size)
	{
		return courses.ContainsKey(Key(level, size));
	}

	public void Select(int level, int size)
	{
		selected = courses[Key(level, size)];
	}

	/// <summary>
	/// A new copy of the selected course, so a race may change it freely.
	/// </summary>
	public LevelData Layout()
	{
		LevelData level = new LevelData();
		level.Settings.LapCount = int.Parse(selected[2]);
		for (int index = 3; index < selected.Length; index++)
		{
			string[] values = selected[index].Split(',');
			level.Points.Add(new SegmentInfo { X = int.Parse(values[0]), Y = int.Parse(values[1]), BandCount = int.Parse(values[2]), TileCode = int.Parse(values[3]), StopId = int.Parse(values[4]) });
		}
		return level;
	}
}
