/*
 * Defines a resettable check that reports satisfaction and produces a result object.
 */
using System.Security.Cryptography;

interface IValidationHook
{
	bool IsSatisfied();

	object CreateResult();

	void Reset();
}
