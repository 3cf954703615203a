/*
 * Boot project save target. Area1And2 is 3, which is the bitwise OR of Area1 (1) and Area2 (2).
 */
using System.ComponentModel.Composition;
using System.Dynamic;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public enum BootProjectType
    {
        DontSave =  0,
        Area1    =  1,
        Area2    =  2,
        Area1And2 = 3
    }
}
