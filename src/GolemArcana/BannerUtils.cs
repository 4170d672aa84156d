/*
 * Loads banner part definitions (presets, shapes, patterns, colors and sigils) from tagged JSON
 * content files into static tables keyed by each entry's ItemIndex, and hands them to callers
 * through a callback. RequestBannerData queues a buffered process on ContentManager, and that
 * process queues one further process per file. Each per-file process loads its file
 * asynchronously, parses it and fills the tables. GetBannerData answers at once when the tables
 * are ready; otherwise it starts loading and passes the request to a ContentManager coroutine. The
 * bannersLoading and bannersInitialized flags are the shared state that keeps loads from being
 * queued twice.
 */
using UnityEngine;
using Parse;
using System.Collections;
using System;
using CielaSpike;
using System.Collections.Generic;

namespace GolemArcana {
	using fastJSON;

	public static class BannerUtils {
		public delegate void BannerDataRequestCallback(Hashtable json);

		public static int FACTION_INDEX_OFFSET = 9990;

		public static string PRINTSTRING = "PRINT_";
		public static string THUMBSTRING = "THUMB_";

		/// <summary>
		/// Holds the whole of the most recently parsed file; with several files, each one
		/// overwrites the previous.
		/// </summary>
		public static Hashtable allJSON = null;
		/// <summary>
		/// Entries are keyed by ItemIndex, and a later entry with the same index replaces an
		/// earlier one, even across files.
		/// </summary>
		public static Dictionary<int, Hashtable> frameJSONData = new Dictionary<int, Hashtable>();
		public static Dictionary<int, Hashtable> patternJSONData = new Dictionary<int, Hashtable>();
		public static Dictionary<int, Hashtable> colorJSONData = new Dictionary<int, Hashtable>();
		public static Dictionary<int, Hashtable> sigilJSONData = new Dictionary<int, Hashtable>();
		public static Dictionary<int, Hashtable> presetJSONData = new Dictionary<int, Hashtable>();

		/// <summary>
		/// Set after each file finishes parsing, so it becomes true as soon as any one file is
		/// done.
		/// </summary>
		public static bool bannersInitialized = false;
		private static bool bannersLoading = false;

		public static void RequestBannerData() {
			// Repeat calls during a load return without queuing anything.
			if (bannersLoading) {
				return;
			}

			bannersLoading = true;

			LazySingletonBehavior<ContentManager>.Instance.AddBufferedProcess(
				delegate(){
					// ToArray takes a snapshot of the file list. Each file is passed as args[0] to
					// its own buffered process and read back there through CurrentBufferedProcess.
					foreach (var bannerFile in LazySingletonBehavior<ContentManager>.Instance.GetAllJSONDataFilesWithTag("BannerData").ToArray()) {
						LazySingletonBehavior<ContentManager>.Instance.AddBufferedProcess(
							delegate() {
								ContentManager.BufferedProcess process = LazySingletonBehavior<ContentManager>.Instance.CurrentBufferedProcess;
								string file = (string)process.args[0];
								LazySingletonBehavior<ContentManager>.Instance.LoadContentAsync(file, delegate(string fileURL, byte[] bannerBytes) {
									string banners = System.Text.Encoding.UTF8.GetString(bannerBytes);
									Hashtable json = (Hashtable)JSON.Parse(banners);

									// Throws before any table or flag is touched for this file.
									if (json == null) {
										throw new FormatException("Error parsing Scenario JSON (banners): " + file);
									}

									allJSON = json;

									if (json.ContainsKey("Presets")){
										ArrayList presets = (ArrayList)json["Presets"];
										for (int i=0; i<presets.Count; i++) {
											Hashtable data = (Hashtable)presets[i];
											
											// The parser boxes numbers as double, so the value is
											// unboxed as double and then truncated to int, e.g.
											// 3.0 becomes 3.
											int index = (int)(double)data["ItemIndex"];
											presetJSONData[index] = data;
										}
									}

									if (json.ContainsKey("Shapes")){
										ArrayList shapes = (ArrayList)json["Shapes"];
										for (int i=0; i<shapes.Count; i++) {
											Hashtable data = (Hashtable)shapes[i];
											
											int index = (int)(double)data["ItemIndex"];
											frameJSONData[index] = data;
										}
									}

									if (json.ContainsKey("Patterns")){
										ArrayList patterns = (ArrayList)json["Patterns"];
										for (int i=0; i<patterns.Count; i++) {
											Hashtable data = (Hashtable)patterns[i];
											
											int index = (int)(double)data["ItemIndex"];
											patternJSONData[index] = data;
										}
									}


									if (json.ContainsKey("Colors")){
										ArrayList colors = (ArrayList)json["Colors"];
										for (int i=0; i<colors.Count; i++) {
											Hashtable data = (Hashtable)colors[i];
											
											int index = (int)(double)data["ItemIndex"];
											colorJSONData[index] = data;
										}
									}

									if (json.ContainsKey("Sigils")){
										ArrayList sigils = (ArrayList)json["Sigils"];
										for (int i=0; i<sigils.Count; i++) {
											Hashtable data = (Hashtable)sigils[i];
											
											int index = (int)(double)data["ItemIndex"];
											sigilJSONData[index] = data;
										}
									}
									bannersInitialized = true;
									bannersLoading = false;

									// Lets ContentManager move on to the next queued process once
									// this file's data is stored.
									LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
								},
								null, true);
							},
							new object[]{bannerFile});
					}
					
					// The outer process ends right after queuing the per-file processes; the
					// loading itself happens in those processes.
					LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
				},
				null);
		}

		public static void GetBannerData(int index, BannerPart bannerPart, BannerDataRequestCallback callback) {
			if (bannersInitialized) {
				if (callback != null) {
					Hashtable data = null;

					switch(bannerPart) {
					case BannerPart.BannerPart_Frame:
						// An unknown index falls back to the entry stored under -1. If that is
						// missing too, data stays null.
						if (!frameJSONData.TryGetValue(index, out data)) {
							frameJSONData.TryGetValue(-1, out data);
							
						}
						break;
					case BannerPart.BannerPart_Pattern:
						if (!patternJSONData.TryGetValue(index, out data)) {
							patternJSONData.TryGetValue(-1, out data);

						}
						break;
					case BannerPart.BannerPart_Color:
						if (!colorJSONData.TryGetValue(index, out data)) {
							colorJSONData.TryGetValue(-1, out data);
							
						}
						break;
					case BannerPart.BannerPart_Sigil:
						if (!sigilJSONData.TryGetValue(index, out data)) {
							sigilJSONData.TryGetValue(-1, out data);
							
						}				
						break;
					case BannerPart.BannerPart_Preset:
						// Presets have no -1 fallback, so an unknown preset index yields null.
						presetJSONData.TryGetValue(index, out data);	
						break;
					case BannerPart.BannerPart_ALL:
						// Returns the last parsed file in full rather than a single entry.
						data = allJSON;
						break;
					}
					
					// The callback runs even when data is null, so callers must handle a missing
					// entry.
					callback(data);
				}
			}
			else {
				// Before initialization the callback is not called here; it goes to the
				// ContentManager coroutine together with the index and part.
				RequestBannerData();
				LazySingletonBehavior<ContentManager>.Instance.StartCoroutine(
					LazySingletonBehavior<ContentManager>.Instance.GetBannerData(index, bannerPart, callback));

			}			
		}
	}
}
