/*
 * Declares the shared field state of this partial node class, which derives from FunctionNode:
 * fixed constants, three terminal collections, timing and progress fields named m_faze and
 * m_sub_faze, ten BoolVariableMemory flags, a StreamWriter, and PIC and FIC activation and memory
 * values. Because the class is partial, every part of it works on these same fields within one
 * node instance.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using System.IO;

namespace RALROVO.AlvoTix.FBDAdvancedControl
{
    public partial class C200_TORRIRENTankControlNode : FunctionNode
    {
        // Konstanty
        private const double m_K_tl = 1.0; //1s
        private const double m_K_PIC_min = 120.0;  // minimální tlak v tanku za provozu, 120 kPa
        /// <summary>
        /// Together with m_K_PIC_min this gives a band 10 kPa wide, from 130.0 down to 120.0.
        /// </summary>
        private const double m_K_PIC_max = 130.0;  // maximální tlak v tanku za provozu, 130 kPa

        // vstupne/vystupne vetvy
        private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;

        // faze zpracovani
        private int m_sub_faze;
        private System.DateTime m_faze_start_time;
        private double m_wait_time;
        private long m_last_faze;
        private double m_doba_faze;
        private System.DateTime m_vzd_delay;
        private bool m_faze_ukoncena_signalized;
        private bool m_load_params;
        private bool m_save_faze;
        private System.DateTime m_start_time;

        // flags
        private RALROVO.EvaluationEngine.FBD.FunctionNode.BoolVariableMemory tank_tic_man_readflag_mem;
        /// <summary>
        /// Each of the ten flags is a BoolVariableMemory. Nine of them cover every pairing of tic,
        /// pic and fic with man, mvm and sv, and the tenth is for ster_filtru.
        /// </summary>
        private RALROVO.EvaluationEngine.FBD.FunctionNode.BoolVariableMemory tank_pic_man_readflag_mem;
        private RALROVO.EvaluationEngine.FBD.FunctionNode.BoolVariableMemory tank_fic_man_readflag_mem;
        private RALROVO.EvaluationEngine.FBD.FunctionNode.BoolVariableMemory tank_tic_mvm_readflag_mem;
        private RALROVO.EvaluationEngine.FBD.FunctionNode.BoolVariableMemory tank_pic_mvm_readflag_mem;
        private RALROVO.EvaluationEngine.FBD.FunctionNode.BoolVariableMemory tank_fic_mvm_readflag_mem;
        private RALROVO.EvaluationEngine.FBD.FunctionNode.BoolVariableMemory tank_tic_sv_readflag_mem;
        private RALROVO.EvaluationEngine.FBD.FunctionNode.BoolVariableMemory tank_pic_sv_readflag_mem;
        private RALROVO.EvaluationEngine.FBD.FunctionNode.BoolVariableMemory tank_fic_sv_readflag_mem;
        private RALROVO.EvaluationEngine.FBD.FunctionNode.BoolVariableMemory tank_ster_filtru_readflag_mem;

        private bool m_after_init;

        /// <summary>
        /// It has no access modifier, so under C# defaults it is private like the other fields.
        /// </summary>
        StreamWriter sw;

        private bool writing_in_process;
        private int m_Active_FIC_Set;    // 1 = Active | 0-not active

        private int m_Active_PIC_Set;    // 1 = Active | 0-not active

        private bool m_Max_Tlak;

        /// <summary>
        /// This double is paired with the bool below. m_MVHL_mem_FIC and m_MVHL_inmem_FIC repeat
        /// the same layout for FIC.
        /// </summary>
        private double m_MVHL_mem_PIC;

        private bool m_MVHL_inmem_PIC;

        private double m_MVHL_mem_FIC;

        private bool m_MVHL_inmem_FIC;
    }
}
