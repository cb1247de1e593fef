/*
 * Components that put their content back to an initial state.
 */
using UnityEngine;

namespace SELVARIA.Toolkit
{
    public interface IResetable
    {
        void ResetContent();
    }
}
