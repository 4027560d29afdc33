/*
 * Mishap kinds; declaration order fixes their values, Rat 0 to Injury 5.
 */
namespace GameRules.Core;

public enum Mishap
{
    Rat,
    Fire,
    Theft,
    Facility,
    Pest,
    Injury,
}
