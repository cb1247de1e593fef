using UnityEngine;

namespace SELVARIA.Toolkit
{
    /// <summary>
    /// Stateless condition registered by name in GameConditionEntry.library; the arguments live on
    /// the entry.
    /// </summary>
    public interface GameCondition
    {
        GamePropertyArg[] GetArgs();
        bool Eval(GameConditionEntry entry, GameObject target = null);
    }
}
