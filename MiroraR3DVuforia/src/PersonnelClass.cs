    /*
     * Serializable data shapes: a wrapper class holding an array of entries, each carrying one
     * description string.
     */
    using UnityEngine;
    [System.Serializable]
    public class PersonnelClassesInfo
    {
        public string personnelClassPropertyDescription;
    }
    [System.Serializable]
    public class PersonnelClasses 
    {
        public PersonnelClassesInfo[] personnelClassesList;
    }
