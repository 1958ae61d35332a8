/*
 * Wraps NCMB callback calls as awaitable UniTasks and maps each operation to a cloud class: users,
 * play history, errors and the master seed. Registration stores the returned object ID in
 * PlayerPrefs. The history and ranking queries fill collections owned by the caller, filtered by
 * world seed. An NCMBException is logged as a warning and turned into an empty string, a zero
 * count, an empty list or a false flag, so callers don't receive it. SendHistory alone uses the
 * raw callback and returns immediately.
 */
using System;
using System.Collections.Generic;
using NCMB;
using UniRx.Async;
using UnityEngine;

namespace app
{
    /// <summary>
    /// クラウドデータベース(NCMB)とのやりとり
    /// ユーザー登録、プレイ履歴とエラーの送信、同じワールドの履歴とランキングの取得、マスターシードの取得
    /// </summary>
    public static class LeaderboardManager
    {
        /// <summary>
        /// PlayerPrefsのキー
        /// </summary>
        public static class UserData
        {
            /// <summary>
            /// These are keys in PlayerPrefs. RegisterUser reads NAME, which comes back as an empty
            /// string when it was never set.
            /// </summary>
            public const string OBJECT_ID = "objectID";
            public const string NAME = "userName";
        }

        #region NCMBのクラス名
        const string USER = "UserData";
        const string HISTORY = "History";
        const string HISTORY_MINI = "HistoryMini";
        const string ERROR = "Error";
        const string MASTER = "MasterData";
        const string SEED = "seed";
        const string CREATE_DATE = "createDate";
        #endregion

        /// <summary>
        /// The maximum number of rows fetched for a ranking.
        /// </summary>
        const int RANKING_NUM = 10;

        /// <summary>
        /// ユーザーを登録して、そのIDを返す(失敗したら空文字)
        /// </summary>
        public static async UniTask<string> RegisterUser()
        {
            var obj = new NCMBObject(USER);
            // The user name is stored under the History.USERNAME key, so user and history records
            // share that field name.
            obj[History.USERNAME] = PlayerPrefs.GetString(UserData.NAME);
            try
            {
                await save(obj);
            }
            catch (NCMBException e)
            {
                Debug.LogWarning("ユーザー登録に失敗しました\n" + e);
                return string.Empty;
            }
            // ObjectId is read only after the save has completed without error.
            PlayerPrefs.SetString(UserData.OBJECT_ID, obj.ObjectId);
            return obj.ObjectId;
        }

        public static async UniTask SendError(Error error)
        {
            var obj = new NCMBObject(ERROR);
            // The Error object fills in the record's fields itself before the record is saved.
            error.send(obj);
            try
            {
                await save(obj);
            }
            catch (NCMBException e)
            {
                Debug.LogWarning("エラーの送信に失敗しました\n" + e);
            }
        }

        public static void SendHistory(HistoryMini history)
        {
            var obj = new NCMBObject(HISTORY_MINI);
            history.send(obj);
            // Fire-and-forget: the method returns before the upload finishes, and failures are
            // only logged.
            obj.SaveAsync(e =>
            {
                if (e != null)
                {
                    Debug.LogWarning("履歴の送信に失敗しました\n" + e);
                }
            });
        }

        /// <summary>
        /// 同じワールドの新しい履歴をlistに読み込み、その数を返す
        /// </summary>
        public static async UniTask<int> GetHistoryList(History[] list, int seed)
        {
            var query = new NCMBQuery<NCMBObject>(HISTORY);
            query.WhereEqualTo(History.WORLD_ID, seed);
            query.OrderByDescending(CREATE_DATE);
            // The length of the caller's array caps the query. Slots beyond the returned count
            // keep their old contents.
            query.Limit = list.Length;
            try
            {
                var found = await find(query);
                for (int i = 0; i < found.Count; i++)
                {
                    // Existing History objects are reused, and only null slots get new ones.
                    list[i] ??= new History();
                    list[i].recieve(found[i]);
                }
                return found.Count;
            }
            catch (NCMBException e)
            {
                Debug.LogWarning("履歴の取得に失敗しました\n" + e);
                return 0;
            }
        }

        /// <summary>
        /// 同じワールドをクリアした履歴を、プレイ時間の短い順にrankingへ読み込む
        /// </summary>
        public static async UniTask GetRanking(List<History> ranking, int seed)
        {
            // The list is cleared first, so a failed query leaves the caller with an empty list
            // rather than stale entries.
            ranking.Clear();
            var query = new NCMBQuery<NCMBObject>(HISTORY);
            query.WhereEqualTo(History.WORLD_ID, seed);
            query.WhereEqualTo(History.CLEAR, true);
            // Ascending play time puts the fastest clears first, up to RANKING_NUM rows.
            query.OrderByAscending(History.PLAYTIME);
            query.Limit = RANKING_NUM;
            try
            {
                foreach (var obj in await find(query))
                {
                    var history = new History();
                    history.recieve(obj);
                    ranking.Add(history);
                }
            }
            catch (NCMBException e)
            {
                Debug.LogWarning("ランキングの取得に失敗しました\n" + e);
            }
        }

        /// <summary>
        /// サーバーに登録された最新のワールドシード
        /// </summary>
        public static async UniTask<(bool success, int seed)> GetMasterSeed()
        {
            var query = new NCMBQuery<NCMBObject>(MASTER);
            // The newest record by creation date wins.
            query.OrderByDescending(CREATE_DATE);
            query.Limit = 1;
            try
            {
                var found = await find(query);
                // A missing record, or one without the seed field, reports failure with seed 0.
                if (found.Count == 0 || !found[0].ContainsKey(SEED))
                {
                    return (false, 0);
                }
                // Convert.ToInt32 turns the stored numeric value into an int.
                return (true, Convert.ToInt32(found[0][SEED]));
            }
            catch (NCMBException e)
            {
                Debug.LogWarning("マスターシードの取得に失敗しました\n" + e);
                return (false, 0);
            }
        }

        #region NCMBのコールバックをUniTaskで待つ
        /// <summary>
        /// Polls once per frame until the callback fires, then rethrows the callback's exception so
        /// callers can handle it with try/catch.
        /// </summary>
        static async UniTask save(NCMBObject obj)
        {
            bool done = false;
            NCMBException error = null;
            obj.SaveAsync(e => { error = e; done = true; });
            while (!done)
            {
                await UniTask.Yield();
            }
            if (error != null)
            {
                throw error;
            }
        }

        static async UniTask<List<NCMBObject>> find(NCMBQuery<NCMBObject> query)
        {
            bool done = false;
            NCMBException error = null;
            List<NCMBObject> result = null;
            // The callback sets result, error and done, and the loop below waits on done.
            query.FindAsync((list, e) => { result = list; error = e; done = true; });
            while (!done)
            {
                await UniTask.Yield();
            }
            if (error != null)
            {
                throw error;
            }
            return result;
        }
        #endregion
    }
}
