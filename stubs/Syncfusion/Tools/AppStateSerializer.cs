// Stand-in for the Syncfusion Windows Forms controls (written from its callers, not from the vendor's code):
// a keyed store of objects kept in a stream (a BinaryFormatter image of a Hashtable).
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Syncfusion.Runtime.Serialization
{
	public enum SerializeMode
	{
		BinaryFmtStream
	}

	/// <summary>
	/// Reads the stored objects from the stream when made (if the stream has any); SerializeObject and
	/// DeserializeObject work on the objects by key; PersistNow writes them all to the stream.
	/// </summary>
	public class AppStateSerializer
	{
		private Stream m_stream;
		private Hashtable m_objects = new Hashtable();

		public AppStateSerializer(SerializeMode mode, object persistPath)
		{
			m_stream = (Stream)persistPath;
			if (m_stream.CanRead && m_stream.Length > 0)
				m_objects = (Hashtable)new BinaryFormatter().Deserialize(m_stream);
		}

		/// <summary>Stores obj under key; an object already stored there is kept unless replace is set.</summary>
		public void SerializeObject(string key, object obj, bool replace)
		{
			if (replace || !m_objects.ContainsKey(key))
				m_objects[key] = obj;
		}

		/// <summary>The object stored under key, or null.</summary>
		public object DeserializeObject(string key)
		{
			return m_objects[key];
		}

		public void PersistNow()
		{
			m_stream.Position = 0;
			m_stream.SetLength(0);
			new BinaryFormatter().Serialize(m_stream, m_objects);
			m_stream.Flush();
		}
	}
}
