/*
 * Holds an EncounterPopup's saveData in a serializable object whose constructor takes it from the
 * given popup.
 */
using System;
using System.Security.Cryptography;
using ZENVORIA.Logging;
using UnityEngine;
using System.Xml.Serialization;

namespace GolemArcana
{
    [Serializable]
    public class EncounterPopupSerializer
    {
        public EncounterPopup.SaveData saveData;

        public EncounterPopupSerializer(EncounterPopup source)
        {
            this.saveData = source.saveData;
        }
    }    
}
