/*
 * Serializable pairing of a case number with a tracking database name.
 */
using UnityEngine;
using System;
using SELVARIA;

namespace SELVARIA.AR {
    [Serializable()]
    public class CaseDatabase {
        public int caseNum;
        public string databaseName;
    }
}
