/*
 * Builds a 10 by 10 grid of boxes from a prefab. Mass grows with the row. Every physics step,
 * while force is above zero, each box is pushed along +x with a force that grows with its column.
 * The push goes to both ODE and PhysX rigidbody components, so the same grid works with either
 * engine.
 */
using UnityEngine;

namespace Okay.Demos
{
    public class Demo_Friction : MonoBehaviour
    {
        private const float SPACE = 0.4F;
        private const float HEIGHT = 0.05F;

        public GameObject boxFrictionPrefab;

        /// <summary>
        /// NUM_ROW and NUM_COL are constants, so the array can be sized in its field initializer.
        /// </summary>
        private readonly GameObject[,] _body = new GameObject[NUM_ROW, NUM_COL];

        const float MASS = 0.5F;
        private const int NUM_ROW = 10;
        private const int NUM_COL = 10;

        [Range(0F, 1F)]
        public float force = 1F;

        // Use this for initialization
        void Awake()
        {
            for (int row = 0; row < NUM_ROW; ++row)
            {
                float z = SPACE * row;
                for (int col = 0; col < NUM_COL; ++col)
                {
                    float x = SPACE * col;
                    // The centre sits at half of HEIGHT; for example, row 2, col 3 spawns at (1.2,
                    // 0.025, 0.8).
                    var go = Instantiate(boxFrictionPrefab, new Vector3(x, HEIGHT/2, z), Quaternion.identity, transform);
                    _body[row, col] = go;
                    go.name = $"Box {row},{col}";
                    var massBehaviour = go.GetComponent<MassBehaviourBase>();
                    // Row 0 gets 0.5 and row 9 gets 5.0, and ValueIsFinalMass makes this value the
                    // body's mass.
                    massBehaviour.value = MASS * (row+1);
                    massBehaviour.computeMode = MassBehaviourBase.ComputeMode.ValueIsFinalMass;
                }
            }
        }
        
        void FixedUpdate() {
            if (force> 0) {
                for (int row = 0; row < NUM_ROW; ++row) {
                    for (int col = 0; col < NUM_COL; ++col) {
                        var go = _body[row, col];
                        // Column 0 gets force and column 9 gets ten times force; for example,
                        // force 1 gives 10 for the last column.
                        var forceV = new Vector3(force*(col+1), 0, 0);
                        // The force is sent to both an ODE and a PhysX rigidbody lookup, whichever
                        // the prefab carries.
                        go.GetComponent<ODERigidbody>()?.AddForce(forceV);
                        go.GetComponent<Rigidbody>()?.AddForce(forceV);
                    }
                }
            }
        }
    }
}
