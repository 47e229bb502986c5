/*
 * Builds the help page at start by instantiating UI prefabs loaded from Resources under the
 * content transform. The option prefabs come first, then a title and text for each
 * SceneDescription with a description, then every input action asset found on active
 * MonoBehaviours. Input collections are found by reflection over all fields of each behaviour
 * type, and each action is listed with its binding paths, three per line. CreateElement is the
 * single place that parents, names and fills each row.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections.Generic;
using System.Reflection;

namespace Okay.Demos
{
    public class HelpMenu : MonoBehaviour
    {
        /// <summary>
        /// The prefab path is the enum name under Help/UI, so Title loads Help/UI/Title; a missing
        /// prefab fails the assert and null is returned.
        /// </summary>
        private GameObject GetPrefab(PrefabEnum inPrefab)
        {
            Debug.Assert(System.Enum.IsDefined(typeof(PrefabEnum), inPrefab), this);
            string path = "Help/UI/" + inPrefab.ToString();
            var ret = Resources.Load<GameObject>(path);
            Debug.Assert(ret != null, path + " NOT FOUND", this);
            return ret;
        }

        /// <summary>
        /// Rows with a TextMeshProUGUI show inText, or their own name when inText is null or empty,
        /// and rows without one ignore inText. Each row is added as the last child, so call order
        /// sets page order.
        /// </summary>
        private Transform CreateElement(GameObject prefab, string inName, string inText = null)
        {
            GameObject go = Instantiate(prefab, content, instantiateInWorldSpace: true);
            go.transform.localScale = Vector3.one;                  // instantiateInWorldSpace is accounting for different aspect ratios and scaling everything
                                                                    // prefabs are defined with weird world space ...
                                                                    // This solves it
            go.name = inName;
            if (go.GetComponent<TextMeshProUGUI>() != null)
            {
                if (string.IsNullOrEmpty(inText))
                {
                    inText = inName;
                }
                go.GetComponent<TextMeshProUGUI>().text = inText;
            }
            return go.transform;
        }

        /// <summary>
        /// Bindings whose path exactly matches a toSkip name are dropped, and empty paths are
        /// warned about but kept. The given row must have text children 1 to 3, with child 0
        /// holding the action name. Unused slots are blanked, and each further group of three opens
        /// an AdditionalActionBindings row, so seven bindings fill rows of 3, 3 and 1 while none
        /// leaves one row of blanks.
        /// </summary>
        private void AddBindings(InputAction action, Transform actionBindings)
        {
            int start = 0;

            var bindings = new List<InputBinding>();

            foreach (var b in action.bindings)
            {
                if (string.IsNullOrEmpty(b.effectivePath))
                {
                    Debug.LogWarning(action.actionMap.name + "::" + action.name + " has empty binding");
                }
                if (toSkip.Contains(b.effectivePath))
                {
                    continue;
                }
                bindings.Add(b);
            }

            while (true)
            {
                for (int i = 0; i < NUM_BINDINGS_PER_LINE; ++i)
                {
                    TextMeshProUGUI text = actionBindings.GetChild(i + 1).GetComponent<TextMeshProUGUI>();
                    text.text = (i + start) < bindings.Count ? bindings[i + start].effectivePath : "";
                }
                if ((NUM_BINDINGS_PER_LINE + start) >= bindings.Count)
                {
                    break;
                }
                actionBindings = CreateElement(GetPrefab(PrefabEnum.AdditionalActionBindings), action.name);
                start += NUM_BINDINGS_PER_LINE;
            }
        }

        private void CreateActionBindings(InputAction action)
        {
            Transform actionBindings = CreateElement(GetPrefab(PrefabEnum.HelpActionBindings), action.name);

            TextMeshProUGUI text = actionBindings.GetChild(0).GetComponent<TextMeshProUGUI>();
            text.text = action.name;
            AddBindings(action, actionBindings);
        }

        /// <summary>
        /// Option prefabs from ODEAppSettings are added in order and named Option 0, Option 1 and
        /// so on.
        /// </summary>
        private void AddOptions()
        {
            CreateElement(GetPrefab(PrefabEnum.Title), "Options");
            int i = 0;
            foreach (var go in ODEAppSettings.OptionPrefabs)
            {
                CreateElement(go, string.Format("Option {0}", i));
                ++i;
            }
        }

        private void Start()
        {
            // Removes rows placed in the editor so that the page holds only what Start builds.
            content.gameObject.DestroyAllChildren();
            
            AddOptions();
                        
            // types keeps each behaviour type from being scanned twice, and processedFields keeps
            // each input collection type from being listed twice when several behaviours hold one.
            var types           = new HashSet<System.Type>();
            var fieldType       = typeof(IInputActionCollection2);
            var processedFields = new HashSet<System.Type>();

            var sceneDescriptions = ObjectExtension.FindObjectsOfType<SceneDescription>();
            foreach (var sd in sceneDescriptions)
            {
                if (string.IsNullOrEmpty(sd.description))
                {
                    continue;
                }
                CreateElement(GetPrefab(PrefabEnum.Title), sd.gameObject.scene.name);
                CreateElement(GetPrefab(PrefabEnum.Description), sd.gameObject.name, sd.description);
            }

            var monoBehaviors = ObjectExtension.FindObjectsOfType<MonoBehaviour>();
            foreach (var mb in monoBehaviors)
            {
                if (!mb.isActiveAndEnabled)
                {
                    continue;
                }
                var type = mb.GetType();
                if (types.Add(type))
                {
                    // Static and non-public fields are searched too, so private control fields are
                    // found.
                    var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    foreach (var field in fields)
                    {
                        if (!fieldType.IsAssignableFrom(field.FieldType))
                        {
                            continue;
                        }
                        if (!processedFields.Add(field.FieldType))
                        {
                            continue;
                        }
                        var value   = field.GetValue(mb) as IInputActionCollection2;
                        // The action asset is read through a public instance property named asset,
                        // and collections without one add no rows.
                        var assetProperty = value.GetType().GetProperty("asset", BindingFlags.Public | BindingFlags.Instance);

                        if (assetProperty != null)
                        {
                            var fieldName = field.FieldType.Name;
                            CreateElement(GetPrefab(PrefabEnum.Title), fieldName);
                            var actionAsset = assetProperty.GetValue(value) as InputActionAsset;
                            foreach (var actionMap in actionAsset.actionMaps)
                            {
                                CreateElement(GetPrefab(PrefabEnum.HelpInputActionMap), actionMap.name);
                                foreach (var action in actionMap.actions)
                                {
                                    CreateActionBindings(action);
                                }
                            }
                            // An OkayDescription on the field, including an inherited one, adds a
                            // text row after the action maps.
                            var description = field.GetCustomAttribute(typeof(OkayDescription), true) as OkayDescription;
                            if ((description != null) && !string.IsNullOrEmpty(description.description))
                            {
                                CreateElement(GetPrefab(PrefabEnum.Description), fieldName, description.description);
                            }
                        }
                    }
                }
            }
        }

        public RectTransform content;
        /// <summary>
        /// Must equal the number of binding text slots in the row prefabs.
        /// </summary>
        private const int NUM_BINDINGS_PER_LINE = 3;

        /// <summary>
        /// Member names are the prefab file names under Help/UI, so renaming a member breaks its
        /// load.
        /// </summary>
        enum PrefabEnum
        {
            Title,
            HelpInputActionMap,
            HelpActionBindings,
            AdditionalActionBindings,
            Description
        };

        readonly List<string> toSkip = new List<string>()
        {
            "1DAxis",
            "2DVector",
            "3DVector"
        };

    }
}
