using Mirora.R3D.Common;
using Mirora.R3D.Common.Graph;

namespace Mirora.R3D.Core.OperativeProcedure.Player
{
    /// <summary>
    /// Playback data for an action node; one repetition unless set otherwise.
    /// </summary>
    public class ActionEngineInfo : StructInfo<ActionInfo>
    {
        public ActionEngineInfo()
        {
            this.NodeType = GraphElementSpecification.NodeAction;
            this.Repetition = 1;
        }

        #region Custom members

        /// <summary>
        /// Obtém o valor booliano indicando se a instrução do passo é condicionada ao status em tempo real de um dos dispositivos GPIO
        /// </summary>
        public bool IsConditionBased
        {
            get
            {
                // An empty or null condition means the action runs without depending on device
                // state.
                return !string.IsNullOrEmpty(this.Condition);
            }
        }

        /// <summary>
        /// Obtém ou aplica a quantidade de repetições da ação para o passo do POP
        /// </summary>
        public int Repetition { get; set; }

        public string Condition { get; set; }

        public string ReadableCondition { get; set; }

        #endregion
    }
}
