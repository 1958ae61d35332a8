/*
 * Holds an identifier and a log text and writes both into an NCMB object under fixed keys.
 */
using UnityEngine;

namespace app
{
    public class Error
    {
        public string uniqID;
        public string log;

        public readonly static string UNIQ_ID = "uniqID";
        public readonly static string LOG = "log";

        public void send(NCMB.NCMBObject obj)
        {
            obj[UNIQ_ID] = uniqID;
            obj[LOG] = log;
        }
    }
}
