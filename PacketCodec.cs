using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

/// <summary>
/// What a network race's host sends its clients, as bytes, and back: the cars' states, the
/// running order, the targets on the course and their movement, a finish, and painted cells.
/// </summary>
public sealed class PacketCodec
{
	/// <summary>
	/// What a score record tells; a finish is 1.
	/// </summary>
	public enum Kind
	{
		None,
		Finish
	}

	private readonly StructBytes structs = new StructBytes();
	private readonly Dictionary<int, byte[]> sent = new Dictionary<int, byte[]>();

	/// <summary>
	/// True when the data differs from what was last recorded for the slot; it is recorded then.
	/// </summary>
	public bool Changed(int slot, byte[] data)
	{
		byte[] last;
		if (sent.TryGetValue(slot, out last) && last.Length == data.Length)
		{
			bool same = true;
			for (int index = 0; index < data.Length && same; index++)
			{
				same = last[index] == data[index];
			}
			if (same)
			{
				return false;
			}
		}
		sent[slot] = (byte[])data.Clone();
		return true;
	}

	/// <summary>
	/// Every car's number, the number of the car it last slipstreamed behind (0 none), and its
	/// state; null with no cars.
	/// </summary>
	public byte[] EncodeVehicles(TrafficSimulation simulation)
	{
		if (simulation.VehicleCount() == 0)
		{
			return null;
		}
		MemoryStream stream = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(stream);
		writer.Write(simulation.VehicleCount());
		foreach (Route vehicle in simulation.VehicleList())
		{
			writer.Write(vehicle.GetId());
			writer.Write(vehicle.SlipstreamLeader == null ? 0 : vehicle.SlipstreamLeader.GetId());
			WriteFields(writer, vehicle.State);
		}
		return stream.ToArray();
	}

	/// <summary>
	/// Sets each car's state in place, so the lists that hold the cars keep them. Which car is the
	/// player's, and the handles of its sound loops, stay this side's.
	/// </summary>
	public void DecodeVehicles(byte[] data, ref TrafficSimulation simulation)
	{
		BinaryReader reader = new BinaryReader(new MemoryStream(data));
		for (int count = reader.ReadInt32(); count > 0; count--)
		{
			Route vehicle = simulation.FindVehicleById(reader.ReadInt32());
			Route leader = simulation.FindVehicleById(reader.ReadInt32());
			if (vehicle != null)
			{
				vehicle.SlipstreamLeader = leader;
			}
			Status state = vehicle == null ? new Status() : vehicle.State;
			ControllerKind[] marks = { state.Controller, state.SecondController, state.ThirdController };
			int[] sounds = { state.EngineSound, state.SkidSound, state.WindSound, state.TireSound, state.HornSound };
			ReadFields(reader, state);
			state.Controller = marks[0];
			state.SecondController = marks[1];
			state.ThirdController = marks[2];
			state.EngineSound = sounds[0];
			state.SkidSound = sounds[1];
			state.WindSound = sounds[2];
			state.TireSound = sounds[3];
			state.HornSound = sounds[4];
		}
	}

	/// <summary>
	/// The numbers of the cars in running order, then of those still running and of those
	/// finished; null with no cars.
	/// </summary>
	public byte[] EncodeOrder(TrafficSimulation simulation)
	{
		if (simulation.VehicleCount() == 0)
		{
			return null;
		}
		MemoryStream stream = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(stream);
		foreach (List<Route> list in new List<Route>[] { simulation.SortedVehicleList(), simulation.GetRunningVehicles(), simulation.GetFinishedVehicles() })
		{
			writer.Write(list.Count);
			foreach (Route vehicle in list)
			{
				writer.Write(vehicle.GetId());
			}
		}
		return stream.ToArray();
	}

	public void DecodeOrder(byte[] data, ref TrafficSimulation simulation)
	{
		BinaryReader reader = new BinaryReader(new MemoryStream(data));
		foreach (List<Route> list in new List<Route>[] { simulation.SortedVehicleList(), simulation.GetRunningVehicles(), simulation.GetFinishedVehicles() })
		{
			list.Clear();
			for (int count = reader.ReadInt32(); count > 0; count--)
			{
				Route vehicle = simulation.FindVehicleById(reader.ReadInt32());
				if (vehicle != null)
				{
					list.Add(vehicle);
				}
			}
		}
	}

	/// <summary>
	/// Which targets there are: id and kind of each; empty, never null, with none.
	/// </summary>
	public byte[] EncodeEffects(EffectBoard effects)
	{
		MemoryStream stream = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(stream);
		foreach (Target target in effects.Targets())
		{
			writer.Write(target.Id);
			writer.Write((int)target.Kind);
		}
		return stream.ToArray();
	}

	/// <summary>
	/// Takes away the targets not in the data, their hums stopped, and adds those new to it.
	/// </summary>
	public void DecodeEffects(EffectBoard effects, byte[] data)
	{
		List<int> ids = new List<int>();
		BinaryReader reader = new BinaryReader(new MemoryStream(data));
		while (reader.BaseStream.Position < data.Length)
		{
			int id = reader.ReadInt32();
			ItemKind kind = (ItemKind)reader.ReadInt32();
			ids.Add(id);
			if (effects.FindById(id) == null)
			{
				effects.Add(id, kind);
			}
		}
		foreach (Target target in effects.Targets())
		{
			if (!ids.Contains(target.Id))
			{
				AppSettings.SoundPlayer.Stop(target.SoundHandle);
				effects.Remove(target);
			}
		}
	}

	/// <summary>
	/// Each target's state by its id, the car it flies after by that car's number (0 none); null
	/// with no targets.
	/// </summary>
	public byte[] EncodeTargets(EffectBoard effects)
	{
		if (effects.Count() == 0)
		{
			return null;
		}
		MemoryStream stream = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(stream);
		foreach (Target target in effects.Targets())
		{
			writer.Write(target.Id);
			writer.Write(target.ChasedCar == null ? 0 : target.ChasedCar.GetId());
			writer.Write(target.Destination != null);
			WriteFields(writer, target.Destination ?? new Location());
			WriteFields(writer, target);
		}
		return stream.ToArray();
	}

	/// <summary>
	/// Sets each target's state in place; the handle of its hum stays this side's.
	/// </summary>
	public void DecodeTargets(TrafficSimulation simulation, byte[] data, EffectBoard effects)
	{
		BinaryReader reader = new BinaryReader(new MemoryStream(data));
		while (reader.BaseStream.Position < data.Length)
		{
			Target target = effects.FindById(reader.ReadInt32()) ?? new Target();
			Route chasedCar = simulation.FindVehicleById(reader.ReadInt32());
			bool headed = reader.ReadBoolean();
			Location destination = new Location();
			ReadFields(reader, destination);
			int sound = target.SoundHandle;
			ReadFields(reader, target);
			target.SoundHandle = sound;
			target.ChasedCar = chasedCar;
			target.Destination = headed ? destination : null;
		}
	}

	/// <summary>
	/// A score record: kind, car number, place, time and one more value.
	/// </summary>
	public byte[] EncodeScore(Kind kind, int number, int place, int time, int extra)
	{
		ScoreRecord score = new ScoreRecord();
		score.Kind = (int)kind;
		score.VehicleId = number;
		score.Place = place;
		score.Time = time;
		score.Extra = extra;
		return structs.StructToBytes(score);
	}

	public ScoreRecord DecodeScore(byte[] data)
	{
		return structs.BytesToStruct<ScoreRecord>(data);
	}

	/// <summary>
	/// Painted cells: segment (Segment), column across (Across), row along (Along), value (Value) and
	/// tag (Tag) of each; null with none.
	/// </summary>
	public byte[] EncodeCells(List<NativeHeader> headers)
	{
		if (headers.Count == 0)
		{
			return null;
		}
		byte[] data = new byte[0];
		foreach (NativeHeader header in headers)
		{
			data = structs.AppendStruct(header, data);
		}
		return data;
	}

	public void DecodeCells(byte[] data, ref TrackBoard track)
	{
		int size = structs.SizeOf<NativeHeader>();
		for (int offset = 0; offset + size <= data.Length; offset += size)
		{
			NativeHeader header = structs.BytesToStructAt<NativeHeader>(data, offset);
			track.SetCellValues(header.Segment, header.Across, header.Along, header.Value, header.Tag);
		}
	}

	// The states go field by field: numbers, flags and kinds as they are, positions and timed
	// effects by their own fields; handles to other objects stay as they are on each side.

	private static void WriteFields(BinaryWriter writer, object value)
	{
		foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			object item = field.GetValue(value);
			Type type = field.FieldType;
			if (type == typeof(int) || type.IsEnum)
			{
				writer.Write(Convert.ToInt32(item));
			}
			else if (type == typeof(bool))
			{
				writer.Write((bool)item);
			}
			else if (type == typeof(Location))
			{
				WriteFields(writer, item ?? new Location());
			}
			else if (type == typeof(TimedEffect[]))
			{
				foreach (TimedEffect effect in (TimedEffect[])item)
				{
					writer.Write(effect.Expires);
				}
			}
		}
	}

	private static void ReadFields(BinaryReader reader, object value)
	{
		foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			Type type = field.FieldType;
			if (type == typeof(int))
			{
				field.SetValue(value, reader.ReadInt32());
			}
			else if (type.IsEnum)
			{
				field.SetValue(value, Enum.ToObject(type, reader.ReadInt32()));
			}
			else if (type == typeof(bool))
			{
				field.SetValue(value, reader.ReadBoolean());
			}
			else if (type == typeof(Location))
			{
				ReadFields(reader, field.GetValue(value) ?? new Location());
			}
			else if (type == typeof(TimedEffect[]))
			{
				foreach (TimedEffect effect in (TimedEffect[])field.GetValue(value))
				{
					effect.Expires = reader.ReadInt32();
				}
			}
		}
	}
}

/// <summary>
/// What a deferred drawing shows: a car's state or a target, as it was when posted.
/// </summary>
public sealed class StateMessage
{
	public Status Status;
	public Target Target;
	public int Tick;
}
