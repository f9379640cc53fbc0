// Part of the replacement for the networking library that both windows import, written from their calls.
namespace GroupLab.iNetwork {
  using System.Collections.Generic;
  using System.IO;

  /// <summary>
  /// A named message with named double or string fields. On the wire: the name, the field count,
  /// then each field's name, whether it is a string, and its value.
  /// </summary>
  public class Message {
    private readonly Dictionary<string, object> _fields = new Dictionary<string, object>();

    public Message(string name) {
      this.Name = name;
    }

    public string Name { get; }

    public void AddField(string name, double value) {
      _fields[name] = value;
    }

    public void AddField(string name, string value) {
      _fields[name] = value;
    }

    /// <summary>
    /// Throws KeyNotFoundException for a field the message lacks, InvalidCastException for a string field.
    /// </summary>
    public double GetDoubleField(string name) {
      return (double)_fields[name];
    }

    public string GetStringField(string name) {
      return (string)_fields[name];
    }

    internal static Message Read(BinaryReader reader) {
      Message msg = new Message(reader.ReadString());
      int count = reader.ReadInt32();
      for (int i = 0; i < count; i++) {
        string name = reader.ReadString();
        if (reader.ReadBoolean()) {
          msg.AddField(name, reader.ReadString());
        } else {
          msg.AddField(name, reader.ReadDouble());
        }
      }
      return msg;
    }

    internal void Write(BinaryWriter writer) {
      writer.Write(this.Name);
      writer.Write(_fields.Count);
      foreach (KeyValuePair<string, object> field in _fields) {
        string text = field.Value as string;
        writer.Write(field.Key);
        writer.Write(text != null);
        if (text != null) {
          writer.Write(text);
        } else {
          writer.Write((double)field.Value);
        }
      }
    }
  }
}
