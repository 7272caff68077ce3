/*
 * Contract for a pluggable set of Calc functions. It lists main codes, each main code's function
 * codes and their comments, and evaluates a named call from its parsed parameter tokens into a
 * result object.
 */
using System;

namespace TormeNia.Main {
  /**
   * Declare a math/logic/etc. function in a Calc expression
   * 
   * @see MyCalc
   */
    public interface MyCalcFunctions
    {
        MyVector getAvailableFunctionMainCodes();

        MyVector getAvailableFunctionMainCodeComments();

        MyVector getAvailableFunctionCodes(String mainCode);

        MyVector getAvailableFunctionComments(String mainCode);

        void evaluateFunction(MyCalc calc, String function, int paramCount, MyCalc.Token[] paramTokens,
                MyCalcResult calcResult);
    }

}
