/*
 * Supplies display strings for a building's output (title, number, unit, explanation, error) and
 * whether to show a staffing warning.
 */
using UnityEngine;

public interface IOutputInfo
{
    string GetTitle();

    string GetNum();

    string GetExplanation();

    string GetUnit();
    string GetError();
    bool ShowStaffDeficiencyMessage();
}
