/*
 * Snapshots a GameResultTracker into a binary-serializable object and rebuilds a tracker from it,
 * so a game's result log can travel with a saved game. The tracker constructor reads the tracker's
 * private fields and its JsonWriter's private state through reflection. It then closes the writer
 * to capture the whole log file as text and gives the live tracker a fresh writer. GetObjectData
 * and the SerializationInfo constructor move these values in and out of a stream under matching
 * keys. GenerateTracker reverses the capture: it restores the fields, rewrites the log file and
 * attaches a writer carrying the saved state.
 */
using UnityEngine;
using System;
using System.IO;
using System.Reflection;
using ZENVORIA.Logging;
using ZENVORIA.Json;
using Ionic.Zlib;

[Serializable]
public class GameResultTrackerSerializer : System.Runtime.Serialization.ISerializable {
	
	private static ILog log = ZENVORIA.Logging.Logger.GetLogger("GameResultTrackerSerializer");

	/// <summary>
	/// Names the log file, which lives at CurrentResultPath + "/" + gameId + ".json" both when
	/// captured and when rebuilt.
	/// </summary>
	private Guid gameId;
	/// <summary>
	/// Full text of the log file as read after the writer was closed; it stays null if the capture
	/// failed.
	/// </summary>
	private string rawJSON;
	
	/// <summary>
	/// Copies of the tracker's private fields of the same names, read and written by reflection.
	/// </summary>
	private bool writingEvents;
	private DateTime startTime;
	private string scenarioTag;
	private int maxRound;
	private int saveCount;
	private int resumeCount;
	EndGameResult endGameResult;
	
	/// <summary>
	/// Copies of the JsonWriter's private fields of the same names, so the writer made in
	/// GenerateTracker starts with the depth and separator flags the captured one had.
	/// </summary>
	private bool ownWriter;
	private int depth;
	private bool pendingSeparator;
	private bool pendingFieldValue;
	private bool compact;
	private bool writeNullFields;
	
	/// <summary>
	/// Passed to FieldInfo.SetValue when restoring; the field lookups themselves go through
	/// Utilities.GetFieldComprehensive.
	/// </summary>
	private BindingFlags bindingFlags = BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
	
	/// <summary>
	/// Leaves every field at its default; real data comes from the tracker or SerializationInfo
	/// constructors.
	/// </summary>
	public GameResultTrackerSerializer() {
		//Default nothing
	}
	
	public GameResultTrackerSerializer(GameResultTracker source) {
		// A null source is logged and leaves every field at its default, so serializing it stores
		// an empty Guid and null JSON.
		if (source == null) {
			log.Error("Serializer did not recieve a valid GameResultTracker");
			return;
		}
		
		Type resType = source.GetType();
		
		gameId = source.gameId;
		
		JsonWriter writer = null;
		//pull the writer out temporarily because this class can't be serialized with their Json
		var field = Utilities.GetFieldComprehensive("writer", resType);
		// The writer is swapped out mid-capture: its state is copied, the saved event is written,
		// the writer is closed, the file is read, and a new writer is put back on the source so
		// the live tracker keeps logging.
		if (field != null) {
			writer = (JsonWriter)field.GetValue(source);
			
			if (writer != null) {
				try {
					//Get all the fields for the save data
					Type writerType = writer.GetType();
					// These values are read before WriteGameSaved runs, so they describe the
					// writer before the saved event, while rawJSON below includes that event.
					ownWriter = (bool)Utilities.GetFieldComprehensive("ownWriter", writerType).GetValue(writer);
					depth = (int)Utilities.GetFieldComprehensive("depth", writerType).GetValue(writer);
					pendingSeparator = (bool)Utilities.GetFieldComprehensive("pendingSeparator", writerType).GetValue(writer);
					pendingFieldValue = (bool)Utilities.GetFieldComprehensive("pendingFieldValue", writerType).GetValue(writer);
					compact = (bool)Utilities.GetFieldComprehensive("compact", writerType).GetValue(writer);
					writeNullFields = (bool)Utilities.GetFieldComprehensive("writeNullFields", writerType).GetValue(writer);

					//Write the save end of game event
					source.WriteGameSaved();

					//Close the writer so we get the file
					writer.Close();
					//Nab the file from the local data store
					string path = GameResultManager.CurrentResultPath + "/" + gameId + ".json";
					// Read only after Close, so the text holds every event written so far,
					// including the one from WriteGameSaved.
					rawJSON = File.ReadAllText(path);
					
					//Recreate writer and apply old properties to keep it consistent, the first file will then be destroyed clearing space
					writer = GameResultManager.Instance.CreateWriterForTracking(gameId);
					// The replacement writer has a separator marked pending before it is stored
					// into the source's writer field.
					writer.ForcePendingSeperator(true);
					field.SetValue(source, writer, bindingFlags, null, System.Globalization.CultureInfo.InvariantCulture);
				}
				catch (Exception e) {
					// A failure here is only logged: fields assigned before it keep their captured
					// values, later ones stay at defaults, and the source keeps whichever writer
					// it held at that point.
					log.Error("Error serializing JSON Writer: " + e.Message);
					log.Error(e.StackTrace);
				}
			}
		}
		
		// Both checks run after the block, so a missing field logs both messages, since writer is
		// still null then.
		if (field == null) {
			log.Error("Serializer could not retrieve JsonWriterField from GameResultTracker");
		}
		if (writer == null) {
			
			log.Error("Serializer could not retrieve JsonWriter from GameResultTracker");
		}
		
		// These reads run whether or not the writer capture succeeded.
		writingEvents = (bool)Utilities.GetFieldComprehensive("writingEvents", resType).GetValue(source);
		startTime = (DateTime)Utilities.GetFieldComprehensive("startTime", resType).GetValue(source);			
		scenarioTag = (string)Utilities.GetFieldComprehensive("scenarioTag", resType).GetValue(source);
		endGameResult = (EndGameResult)Utilities.GetFieldComprehensive("endGameResult", resType).GetValue(source);			
		maxRound = (int)Utilities.GetFieldComprehensive("maxRound", resType).GetValue(source);			
		saveCount = (int)Utilities.GetFieldComprehensive("saveCount", resType).GetValue(source);			
		resumeCount = (int)Utilities.GetFieldComprehensive("resumeCount", resType).GetValue(source);	
		
	}

	#region ISerializable implementation

	/// <summary>
	/// Keys and types must match those written by GetObjectData, since SerializationInfo throws
	/// when a requested key is missing.
	/// </summary>
	public GameResultTrackerSerializer(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
		gameId = (Guid)info.GetValue("gameId", typeof(Guid));
		
		rawJSON = info.GetString("rawJSON");
		
		writingEvents = info.GetBoolean("writingEvents");
		startTime = info.GetDateTime("startTime");
		scenarioTag = info.GetString("scenarioTag");
		endGameResult = (EndGameResult)info.GetValue("endGameResult", typeof(EndGameResult));
		
		maxRound = info.GetInt32("maxRound");			
		saveCount = info.GetInt32("saveCount");			
		resumeCount = info.GetInt32("resumeCount");		
		
		ownWriter = (bool)info.GetValue("ownWriter", typeof(bool));
		depth = (int)info.GetValue("depth", typeof(int));
		pendingSeparator = (bool)info.GetValue("pendingSeparator", typeof(bool));
		pendingFieldValue = (bool)info.GetValue("pendingFieldValue", typeof(bool));
		compact = (bool)info.GetValue("compact", typeof(bool));
		writeNullFields = (bool)info.GetValue("writeNullFields", typeof(bool));
		
	}
	

	/// <summary>
	/// Each captured field is stored under its own name; a new field must be added here and in the
	/// constructor above.
	/// </summary>
	public void GetObjectData (System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
	{
		info.AddValue("gameId", gameId);
		
		info.AddValue("rawJSON", rawJSON);
		
		info.AddValue("writingEvents", writingEvents);
		info.AddValue("startTime", startTime);
		info.AddValue("scenarioTag", scenarioTag);
		info.AddValue("endGameResult", endGameResult);
		
		info.AddValue("maxRound", maxRound);	
		info.AddValue("saveCount", saveCount);
		info.AddValue("resumeCount", resumeCount);
					
		info.AddValue("ownWriter", ownWriter);
		info.AddValue("depth", depth);
		info.AddValue("pendingSeparator", pendingSeparator);
		info.AddValue("pendingFieldValue", pendingFieldValue);
		info.AddValue("compact", compact);
		info.AddValue("writeNullFields", writeNullFields);
	}
	
	#endregion
	
	/// <summary>
	/// Reuses a GameResultTracker already on target or adds one, then overwrites its fields with
	/// the captured values.
	/// </summary>
	public GameResultTracker GenerateTracker(GameObject target) {
		GameResultTracker tracker = target.GetComponent<GameResultTracker>();
		if (tracker == null)
			tracker = target.AddComponent<GameResultTracker>();
		
		Type resType = tracker.GetType();
		
		tracker.gameId = gameId;
		
		//Set data into the tracker
		Utilities.GetFieldComprehensive("writingEvents", resType).SetValue(tracker, writingEvents, bindingFlags, null, System.Globalization.CultureInfo.InvariantCulture);
		Utilities.GetFieldComprehensive("startTime", resType).SetValue(tracker, startTime, bindingFlags, null, System.Globalization.CultureInfo.InvariantCulture);
		Utilities.GetFieldComprehensive("scenarioTag", resType).SetValue(tracker, scenarioTag, bindingFlags, null, System.Globalization.CultureInfo.InvariantCulture);
		Utilities.GetFieldComprehensive("endGameResult", resType).SetValue(tracker, endGameResult, bindingFlags, null, System.Globalization.CultureInfo.InvariantCulture);			
		Utilities.GetFieldComprehensive("maxRound", resType).SetValue(tracker, maxRound, bindingFlags, null, System.Globalization.CultureInfo.InvariantCulture);			
		Utilities.GetFieldComprehensive("saveCount", resType).SetValue(tracker, saveCount, bindingFlags, null, System.Globalization.CultureInfo.InvariantCulture);			
		Utilities.GetFieldComprehensive("resumeCount", resType).SetValue(tracker, resumeCount, bindingFlags, null, System.Globalization.CultureInfo.InvariantCulture);
		
		//Rebuild the rawJSON file
		string path = GameResultManager.CurrentResultPath + "/" + gameId + ".json";
		// Writes the captured text back, replacing any file at that path, before a writer for the
		// same gameId is created.
		File.WriteAllText(path, rawJSON);
		
		//Create the writer and pass the saved settings into it
		JsonWriter writer = GameResultManager.Instance.CreateWriterForTracking(gameId);
		// The six writer fields are restored one by one so the new writer carries the depth and
		// separator flags held at capture time.
		Type writerType = writer.GetType();
		Utilities.GetFieldComprehensive("ownWriter", writerType).SetValue(writer, ownWriter, bindingFlags, null, System.Globalization.CultureInfo.InvariantCulture);
		Utilities.GetFieldComprehensive("depth", writerType).SetValue(writer, depth, bindingFlags, null, System.Globalization.CultureInfo.InvariantCulture);
		Utilities.GetFieldComprehensive("pendingSeparator", writerType).SetValue(writer, pendingSeparator, bindingFlags, null, System.Globalization.CultureInfo.InvariantCulture);
		Utilities.GetFieldComprehensive("pendingFieldValue", writerType).SetValue(writer, pendingFieldValue, bindingFlags, null, System.Globalization.CultureInfo.InvariantCulture);
		Utilities.GetFieldComprehensive("compact", writerType).SetValue(writer, compact, bindingFlags, null, System.Globalization.CultureInfo.InvariantCulture);
		Utilities.GetFieldComprehensive("writeNullFields", writerType).SetValue(writer, writeNullFields, bindingFlags, null, System.Globalization.CultureInfo.InvariantCulture);
		
		//Apply the writer to the object
		Utilities.GetFieldComprehensive("writer", resType).SetValue(tracker, writer, bindingFlags, null, System.Globalization.CultureInfo.InvariantCulture);
		
		//Log the game resumed.
		tracker.WriteGameResumed();
		
		// Returned after WriteGameResumed has run with the restored writer installed.
		return tracker;
	}
	
}
