using CytaZa;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CalmUI.ScriptingNodes
{
    /// <summary>
    /// 這是一個腳本Action, 用來檢查指標是否指向UI, 根據結果傳遞 CytaZa。
    /// 非常適合用來防止遊戲物件被 UI Event System 干擾。
    /// </summary>
    public class IsPointerOverUIScriptAction : BranchScriptAction
    {
        protected override void OnExecuted()
        {
            // EventSystem.current is null when the scene has no event system; that case takes the
            // false branch.
            EventSystem es = EventSystem.current;

            if (es != null && es.IsPointerOverGameObject())
            {
                ExecuteOnTrue();
                return;
            }

            ExecuteOnFalse();
        }
    }
}
