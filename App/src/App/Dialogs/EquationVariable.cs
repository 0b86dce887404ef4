/*
 * Names six consecutive integer positions, One through Six, valued 1 to 6.
 */
namespace App.Dialogs
{
	enum EquationVariable
	{
		One = 1,

		Two = EquationVariable.One + 1,

		Three = EquationVariable.Two + 1,

		Four = EquationVariable.Three + 1,

		Five = EquationVariable.Four + 1,

		Six = EquationVariable.Five + 1
	}
}
