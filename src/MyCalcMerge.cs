/*
 * Evaluates an operator token with the tokens on either side into a result holder.
 */
namespace TormeNia.Main
{
    public interface MyCalcMerge
    {
        void evaluateMerge(MyCalc calc, MyCalc.Token previousToken, MyCalc.Token operatorToken, MyCalc.Token nextToken, MyCalcResult calcTemp);
    }
}
