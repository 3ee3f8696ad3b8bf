// Stands in for the Facebook SDK example scenes' base menu (the two example menus in src derive from it;
// nothing in the game opens them). There is no immediate-mode GUI here: a button is never pressed and a
// text field keeps its text; results are written to the log.
using UnityEngine;

namespace Facebook.Unity.Example
{
    public abstract class MenuBase : MonoBehaviour
    {
        protected abstract void GetGui();

        protected bool Button(string label) => false;

        protected void LabelAndTextField(string label, ref string text) { }

        protected void HandleResult(IResult result) => Debug.Log("FB result: " + result);
    }
}
