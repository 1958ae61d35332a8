// The values the Opening, Ending and Tutorial scenes set before Awake (rows of Scenes.table).
// Labels show Message_Message ids of issue 8's range (180-199).
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class Story
    {
        public static void opening(GameObject go) => story(go, 180);

        public static void ending(GameObject go)
        {
            Scenes.set(go, "GUIOpening", "IsEnding", true);
            story(go, 182);
            text(go, "TheEnd", 183);
            text(go, "TitleText", 184);
            foreach (var path in new[] { "TheEnd", "TitleText" })   // faded in by the code
                go.transform.Find(path).GetComponent<Text>().color = new Color(1, 1, 1, 0);
        }

        static void story(GameObject go, int message)
        {
            var filter = go.transform.Find("Filter").gameObject;   // the letterbox filter: one material
            Scenes.set(filter, "Filter", "MaterialIndex", 0);
            Scenes.set(filter, "Filter", "Materials", new[] { new Material() });
            text(go, "Message", message);
            text(go, "SkipText", 181);
        }

        // An AppText on the Text at `path` under `go`: the label shows Message_Message `id`.
        static void text(GameObject go, string path, int id)
        {
            var label = go.transform.Find(path).gameObject;
            label.AddComponent(Scenes.type("AppText"));
            Scenes.set(label, "AppText", "Category", "Message");
            Scenes.set(label, "AppText", "MessageID", id);
            Scenes.set(label, "AppText", "CheckUpdate", true);
        }
    }
}
