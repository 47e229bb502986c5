/*
 * Fills two button grids, one for ODE and one for PhysX, with a button for each configured scene.
 * Clicking a button stores the chosen engine and vehicle colour in ODEAppSettings and loads the
 * scene. Buttons for scenes not enabled for that engine stay visible but are disabled and white.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using TMPro;

namespace Okay.Demos
{
    public class ScenesMenu : MonoBehaviour
    {
        void Awake()
        {
            // Both grids must be assigned, because Start clears and fills them.
            Debug.Assert(odeGrid, this);
            Debug.Assert(physxGrid, this);
        }

        private void LoadScene(GotoSceneSettings.SceneNameAndParameter sceneNameAndParameter, ODEAppSettings.PhysicsEngine physicsEngine)
        {
            // Both settings are written before the load is requested so the loaded scene finds
            // them set.
            ODEAppSettings.PhysicsEnginePlay = physicsEngine;
            ODEAppSettings.VehicleColorPlay = sceneNameAndParameter.vehicleColor;
            SceneManager.LoadScene(sceneNameAndParameter.sceneName);
        }

        private void Start()
        {
            // Children already in the grids are removed so only the generated buttons remain.
            odeGrid.gameObject.DestroyAllChildren();
            physxGrid.gameObject.DestroyAllChildren();

            foreach (var sceneNameAndParameter in gotoSceneSettings.sceneNameAndParameters)
            {
                GameObject buttonGO = Instantiate(buttonPrefab, odeGrid.transform);
                buttonGO.name = sceneNameAndParameter.name;
                buttonGO.GetComponentInChildren<TMP_Text>().text = sceneNameAndParameter.name;
                // The lambda captures the foreach variable, which C# makes a fresh variable on
                // each iteration, so each button loads its own entry's scene.
                buttonGO.GetComponent<Button>().onClick.AddListener(() => LoadScene(sceneNameAndParameter, ODEAppSettings.PhysicsEngine.ODE));
                buttonGO.GetComponent<Button>().interactable = sceneNameAndParameter.ode;
                buttonGO.GetComponent<Image>().color = buttonGO.GetComponent<Button>().interactable ? sceneNameAndParameter.buttonColor : Color.white;

                buttonGO = Instantiate(buttonPrefab, physxGrid.transform);
                buttonGO.name = sceneNameAndParameter.name;
                buttonGO.GetComponentInChildren<TMP_Text>().text = sceneNameAndParameter.name;
                buttonGO.GetComponent<Button>().onClick.AddListener(() => LoadScene(sceneNameAndParameter, ODEAppSettings.PhysicsEngine.PhysX));
                buttonGO.GetComponent<Button>().interactable = sceneNameAndParameter.physX;
                buttonGO.GetComponent<Image>().color = buttonGO.GetComponent<Button>().interactable ? sceneNameAndParameter.buttonColor : Color.white;
            }
        }


        public GameObject buttonPrefab;
        public GridLayoutGroup odeGrid;
        public GridLayoutGroup physxGrid;
        public GotoSceneSettings gotoSceneSettings;
    }
}
