/*
 * Numbers node kinds 0 to 3 and relation kinds 4 to 8 in one sequence, with Undefined at -1.
 */
namespace Mirora.R3D.Core.OperativeProcedure
{
    public enum GraphElementSpecification : short
    {
        Undefined = -1,
        NodeOperation = 0,
        NodeStep = 1,
        NodeAction = 2,
        NodeRoot = 3,

        RelationConsecutive = 4,
        RelationContemporary = 5,
        RelationIndistinct = 6,
        RelationRepeated = 7, 
        RelationConditional = 8
    }
}
