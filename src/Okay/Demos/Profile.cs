/*
 * Fills a numRow by numCol grid with stacks of numStacked boxes under this object in Awake; the
 * defaults give 5 x 6 x 5 = 150 boxes.
 */
using UnityEngine;

namespace Okay.Demos
{
  public class Profile : MonoBehaviour
  {
    const float SPACE = 2F;
    const float H0 = 0.6F;
    const float SPACEY = 1.1F;

    public GameObject boxPrefab;
    public int numRow = 5;
    public int numCol = 6;
    public int numStacked = 5;
    
    // Use this for initialization
    void Awake()
    {
        for(int row=0; row<numRow; ++row)
        {
            float z = SPACE * row;
            for(int col=0; col<numCol; ++col)
            {
                float x = SPACE * col;
                for (int stacked=0; stacked<numStacked; ++stacked) {
                    // Stacks start at y 0.6 and step by 1.1; for example, stacked 2 sits at y 2.8.
                    float y = H0 + SPACEY * stacked;
                    var go = Instantiate(boxPrefab, new Vector3(x, y, z), Quaternion.identity, transform);
                    go.name = $"Box {row},{col},{stacked}";
                }
            }
        }
    }
  }
}
