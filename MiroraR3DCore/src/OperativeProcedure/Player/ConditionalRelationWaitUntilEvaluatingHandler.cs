/*
 * Declares a callback signature that receives a condition as a string.
 */
namespace Mirora.R3D.Core.OperativeProcedure.Player
{
    public delegate void ConditionalRelationWaitUntilEvaluatingHandler(string condition);
}
