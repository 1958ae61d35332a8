/*
 * Carries one play record (world, reason, floor, position, message, user name and play time),
 * copies it to and from an NCMB object under fixed keys, and formats play times as text. send
 * writes every property plus a clear value taken from the game manager's boss-defeated state,
 * while recieve reads back everything except that clear value, so isGameCleared keeps whatever it
 * held before.
 */
using UnityEngine;

namespace app
{
    public class History
    {
        public int worldID { get; set; }
        public int reason { get; set; }
        public int floor { get; set; }
        public float positionX { get; set; }
        public float positionY { get; set; }
        public string message { get; set; }
        public string userName { get; set; }
        public float playtime { get; set; }
        public bool isGameCleared { get; set; }

        public override string ToString()
        {
            // Two lines: the user name, then the message.
            return AppString.build(userName).Append("\n").Append(message).ToString();
        }

        public static string getPlayTimeString(float playtime)
        {
            // Each part is truncated, not rounded: 3725.5 gives hour 1, remainder 125.5, minute 2,
            // second 5, so "01:02:05".
            int hour = (int)(playtime / 3600f);
            float temp = playtime - hour * 3600f;
            int minute = (int)(temp / 60f);
            int second = (int)(temp - minute * 60f);

            return string.Format("{0:00}:{1:00}:{2:00}", hour, minute, second);
        }

        /// <summary>
        /// Divides by 60, then takes hundredths of the remainder: 125.25 gives 2, then 5, then 25,
        /// so "02:05:25".
        /// </summary>
        public static string getPlayTimeStringFrame(float playtime)
        {
            int second = (int)(playtime / 60f);
            int frame = (int)(playtime - second * 60f);
            int frame100 = (int)((playtime - second * 60f - frame) * 100f);
            return string.Format("{0:00}:{1:00}:{2:00}", second, frame, frame100);
        }

        public readonly static string WORLD_ID = "worldID";
        public readonly static string REASON = "reason";
        public readonly static string FLOOR = "floor";
        public readonly static string POSITION_X = "positionX";
        public readonly static string POSITION_Y = "positionY";
        public readonly static string MESSAGE = "message";
        /// <summary>
        /// The property is userName, but the stored key is written all in lowercase.
        /// </summary>
        public readonly static string USERNAME = "username";
        public readonly static string PLAYTIME = "playtime";
        public readonly static string CLEAR = "clear";

        public void send(NCMB.NCMBObject obj)
        {
            obj[WORLD_ID] = worldID;
            obj[REASON] = reason;
            obj[FLOOR] = floor;
            obj[POSITION_X] = positionX;
            obj[POSITION_Y] = positionY;
            obj[MESSAGE] = message;
            obj[USERNAME] = userName;
            obj[PLAYTIME] = playtime;
            obj[CLEAR] = Singleton<manager.GameManager>.Instance.isBossDefeated;
        }


        public void recieve(NCMB.NCMBObject obj)
        {
            worldID = obj[WORLD_ID].toInt();
            reason = obj[REASON].toInt();
            floor = obj[FLOOR].toInt();
            positionX = obj[POSITION_X].toFloat();
            positionY = obj[POSITION_Y].toFloat();
            message = obj[MESSAGE].toString();
            userName = obj[USERNAME].toString();
            playtime = obj[PLAYTIME].toFloat();
        }

    }

}
