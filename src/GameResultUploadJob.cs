/*
 * Job that uploads one local game result file to Parse. It decodes the file to check it and to
 * pull out summary fields, uploads the raw bytes as a ParseFile, and then saves a GameResult
 * object that points at that file. UnrecoverableFailure is set only when the file cannot be
 * decoded, so a caller can tell a bad file apart from a failed upload, which leaves the flag
 * false.
 */
using System.Collections;
using UnityEngine;

public class GameResultUploadJob : BackendJob {

    string filename;

    public GameResultUploadJob (string filename) {
        this.filename = filename;
        this.UnrecoverableFailure = false;
    }

    public bool UnrecoverableFailure { get; private set; }

    protected override IEnumerator JobRoutine(MonoBehaviour methodCaller) {

        // The read happens outside the try, so an I/O error here does not set
        // UnrecoverableFailure.
        byte[] data = System.IO.File.ReadAllBytes(filename);
        var finfo = new System.IO.FileInfo(filename);

        Hashtable h = null;
        try {
            h = GameResultManager.DecodeResultFile(filename);
        } catch (System.Exception ex) {
            UnrecoverableFailure = true;
            StopJob(true, "Error decoding result file: " + filename + ": " + ex.Message);
            yield break;
        }

        if (h == null) {
            UnrecoverableFailure = true;
            StopJob(true, "Unknown error decoding result file: " + filename);
            yield break;
        }
            
        // The stored name keeps only the extension, so a file named 'x.res' is uploaded as
        // 'result.res'.
        var file = new Parse.ParseFile("result" + finfo.Extension, data);
        var saveTask = file.SaveAsync();
        while(!saveTask.IsCompleted) {
            yield return null;
        }
        string error;
        if(!TaskSuccess(saveTask, out error)) {
            StopJob(true, error);
            yield break;
        }

        var result = new Parse.ParseObject("GameResult");

        result["guid"] = (string)h["guid"];
        result["startTime"] = System.DateTime.Parse((string)h["startTime"]);
        result["endTime"] = System.DateTime.Parse((string)h["endTime"]);
        if (h.ContainsKey("victor")) {
            // The decoded number is held as a double, so it is unboxed as double before the int
            // cast; 2.0 becomes 2.
            result["victor"] = (int)(double)h["victor"];
        }
        result["file"] = file;

        int count = 0;
        // count starts at 1 and goes up for every army, named or not, so an unnamed second army
        // becomes 'Player 2'.
        foreach (var o in (System.Collections.ArrayList)h["armies"]) {
            count++;
            var a = (System.Collections.Hashtable)o;
            if(a.ContainsKey("name")) {
                result.AddToList("players", a["name"]);
            } else {
                result.AddToList("players", "Player " + count);                
            }        
        }

        var scenario = (System.Collections.Hashtable)h["scenario"];
        result["scenarioName"] = scenario["name"].ToString();

        // determine total rounds
        if (h.ContainsKey("events")) {
            // grab the max round
            int maxRound = -1;
            // Events that are not tables, or that have no zr, are skipped; zr values 1, 3 and 2
            // give totalRounds 3, and with none totalRounds is not set.
            foreach (var o in (System.Collections.ArrayList)h["events"]) {
                var evt = o as System.Collections.Hashtable;
                if (evt != null && evt.ContainsKey("zr")) {
                    maxRound = Mathf.Max(maxRound, System.Convert.ToInt32(evt["zr"]));
                }
            }
            if (maxRound >= 0) {
                result["totalRounds"] = maxRound;
            }
        }

        saveTask = result.SaveAsync();
        while(!saveTask.IsCompleted) {
            yield return null;
        }

        if(!TaskSuccess(saveTask, out error)) {
            StopJob(true, error);
            yield break;
        }
        
        StopJob(false, Localize.Strings.T("Result Saved"));
        yield break;
    }
}
