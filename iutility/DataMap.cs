using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Windows.Forms;

namespace iutility
{
    /// <summary>
    /// Summary description for DataMap.
    /// </summary>
    public class DataMap
    {
        /// <summary>
        /// Values by key; alKey keeps insertion order so Keys and the int indexer are stable.
        /// </summary>
        private Hashtable ht;

        private ArrayList alKey;

        public object this[string sKey]
        {
            get { return GetParam(sKey); }
            set { SetParam(sKey, value); }
        }

        /// <summary>
        /// Index into insertion order; throws when out of range.
        /// </summary>
        public object this[int iNo]
        {
            get { return GetParam((string)alKey[iNo]); }
        }

        public string[] Keys
        {
            get { return GetKeys(); }
        }

        /// <summary>
        /// To Get the count of data map
        /// </summary>
        public int Count
        {
            get { return GetSize(); }
        }

        public DataMap()
        {
            ht = new Hashtable();
            alKey = new ArrayList();
        }

        /// <summary>
        /// Constructor with DataRow
        /// </summary>
        /// <param name="dr">Data Row containing row</param>
        public DataMap(DataRow dr) : this()
        {
            int iColCount;
            string[] sColName;
            int i;

            iColCount = dr.Table.Columns.Count;
            sColName = new string[iColCount];

            for(i = 0; i < iColCount; i++)
            {
                sColName[i] = dr.Table.Columns[i].ColumnName;
            }
            for(i = 0; i < iColCount; i++)
            {
                SetParam(sColName[i], dr.ItemArray[i]);
            }
        }

        /// <summary>
        /// Constructor with DataTable
        /// </summary>
        /// <param name="dt">Data table</param>
        public DataMap(DataTable dt) : this()
        {
            int iRowCount;
            string[] sKey;
            int i;

            // Expects a key in column 0 and a value in column 1 of each row; a later duplicate key
            // overwrites the earlier value but keeps its first position.
            iRowCount = dt.Rows.Count;
            sKey = new string[iRowCount];
            for(i = 0; i < iRowCount; i++)
            {
                sKey[i] = Convert.ToString(dt.Rows[i][0]);
            }
            for(i = 0; i < iRowCount; i++)
            {
                SetParam(sKey[i], dt.Rows[i][1]);
            }

        }

        /// <summary>
        /// To Set Parameters
        /// </summary>
        /// <param name="sKey">Key String</param>
        /// <param name="oValue">Object Value</param>
        public void SetParam(string sKey, object oValue)
        {
            // Empty and null keys are dropped silently.
            if(sKey == string.Empty) return;
            if(sKey == null) return;
            
            // DBNull is stored as null so the typed getters treat it like a missing key.
            if(oValue is System.DBNull)
            {
                oValue = null;
            }
            
            ht[sKey] = oValue;                   
            CheckList(sKey);                     
        }

        /// <summary>
        /// To check list
        /// </summary>
        /// <param name="sKey">Key String</param>
        private void CheckList(string sKey)
        {
            if(!alKey.Contains(sKey))
            {
                alKey.Add(sKey);
            }
        }

        /// <summary>
        /// To get parameter
        /// </summary>
        /// <param name="sKey">Key String</param>
        /// <returns>object</returns>
        public object GetParam(string sKey)
        {
            return ht[sKey];
        }

        public int GetSize()
        {
            return ht.Count;
        }

        /// <summary>
        /// To get string parameter array
        /// </summary>
        /// <param name="asKey">Array of string keys</param>
        /// <returns>string Array</returns>
        public string[] GetStrParamArray(string[] asKey)
        {
            int i;
            string[] asVal = new string[asKey.Length];

            // On an empty map the result holds nulls, not the "" GetStrParam would give.
            if (GetSize() != 0)
            {
                for (i = 0; i < asKey.Length; i++)
                {
                    asVal[i] = GetStrParam(asKey[i]);
                }
            }
            return asVal;
        }

        /// <summary>
        /// To get keys
        /// </summary>
        /// <returns>string Array</returns>
        public string[] GetKeys()
        {
            // Copy of the keys; changing the array does not change the map.
            return (string[])alKey.ToArray(typeof(string));
        }


        /// <summary>
        /// To get string Parameter
        /// </summary>
        /// <param name="sKey">Key String</param>
        /// <returns>string</returns>
        public string GetStrParam(string sKey)
        {
            object o = ht[sKey];
            if(o == null)
            {
                return "";
            }
            return o.ToString();
        }

        /// <summary>
        /// To get boolean parameter
        /// </summary>
        /// <param name="sKey">Key String</param>
        /// <returns>boolean</returns>
        public bool GetBoolParam(string sKey)
        {
            bool b = false;
            try
            {
                object o = ht[sKey];
                // Missing or empty values read as false; "true"/"false" are parsed first, then
                // numbers, where any non-zero is true.
                if (o == null || Convert.ToString(o) == string.Empty)
                {
                    return b;
                }
                if (!Boolean.TryParse(o.ToString(), out b))
                {
                    try
                    {
                        b = Convert.ToBoolean(Convert.ToInt32(o));
                    }
                    catch (Exception e)
                    {
                        // Non-boolean, non-numeric text such as "yes" shows this message and
                        // yields false.
                        System.Windows.Forms.MessageBox.Show("Ln 264 " + e.Message + " " + e.StackTrace);
                        b = false;
                    }
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Ln 270 " + e.Message + " " + sKey);
            }
            return b;
        }

        /// <summary>
        /// Gets integer parameter
        /// </summary>
        /// <param name="sKey">Key String</param>
        /// <returns>integer</returns>
        public int GetIntParam(string sKey)
        {
            object o = ht[sKey];
            // Throws on a missing key (null) or on text that is not an integer; unlike the string
            // and bool getters there is no default.
            return Int32.Parse(o.ToString());
        }

        /// <summary>
        /// Gets Long Parameter
        /// </summary>
        /// <param name="sKey">Key String</param>
        /// <returns>long</returns>
        public long GetLongParam(string sKey)
        {
            object o = ht[sKey];
            return Int64.Parse(o.ToString());
        }

        /// <summary>
        /// Get Double parameter
        /// </summary>
        /// <param name="sKey">Key String</param>
        /// <returns>double</returns>
        public double GetDoubleParam(string sKey)
        {
            object o = ht[sKey];
            return Double.Parse(o.ToString());
        }

        public void Clear()
        {
            ht.Clear();
            alKey.Clear();
        }

        /// <summary>
        /// Check whether it is empty
        /// </summary>
        /// <param name="sKey">Key String</param>
        /// <returns>boolean</returns>
        public bool IsEmpty(string sKey)
        {
            // True for a missing key and for a key stored with a null or DBNull value.
            return (GetParam(sKey)) == null;
        }

        /// <summary>
        /// Delete Paramater
        /// </summary>
        /// <param name="sKey">Key String</param>
        public void Remove(string sKey)
        {
            ht.Remove(sKey);
            alKey.Remove(sKey);
        }

        /// <summary>
        /// Append Datamap
        /// </summary>
        /// <param name="dm">Data Map</param>
        public void Append(DataMap dm)
        {
            // Values are copied as strings, so booleans and numbers become text in this map.
            string[] Keys = dm.Keys;
            string[] Vals = dm.GetStrParamArray(Keys);
            for (int i = 0; i < Keys.Length; i++)
                SetParam(Keys[i], Vals[i]);
        }
    }
}
