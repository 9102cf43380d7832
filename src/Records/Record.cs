/*
 * Stores race times as a JSON list in PlayerPrefs and keeps only the five fastest. AddRecord
 * loads, appends, sorts and truncates, then saves; Load returns an empty list when nothing is
 * stored or the JSON cannot be read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Code.Records
{
    [System.Serializable]
    public class Record
    {
        public string name;
        public long totalMilliseconds;

        public Record(string name, long ms)
        {
            this.name = name;
            totalMilliseconds = ms;
        }

        public string formattedTime => FormatTime(totalMilliseconds);

        private string FormatTime(long ms)
        {
            // Example: 125007 ms gives 2 minutes, 5 seconds and 7 ms, formatted as 02:05:007.
            long minutes = ms / 60000;
            long seconds = ms % 60000 / 1000;
            long millis = ms % 1000;
            return string.Format("{0:D2}:{1:D2}:{2:D3}", minutes, seconds, millis);
        }
    }
    
    public static class RecordsService
    {
        private const string Key = "RaceRecords";

        public static List<Record> Load()
        {
            string json = PlayerPrefs.GetString(Key, "[]");
            try
            {
                return JsonConvert.DeserializeObject<List<Record>>(json) ?? new List<Record>();
            }
            catch
            {
                return new List<Record>();
            }
        }

        private static void Save(List<Record> records)
        {
            string json = JsonConvert.SerializeObject(records);
            PlayerPrefs.SetString(Key, json);
            PlayerPrefs.Save();
        }

        public static void AddRecord(string name, long totalMs)
        {
            var records = Load();
            records.Add(new Record(name, totalMs));
            // OrderBy is stable, so an equal later time ranks below the older one and is the first
            // to drop past five.
            Save(records.OrderBy(r => r.totalMilliseconds).Take(5).ToList());
        }
    }

}
