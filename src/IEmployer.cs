/*
 * Workplace contract: where an assigned villager goes, whether the workplace is open, the
 * assignment callback and the skill it uses.
 */
using UnityEngine;

public interface IEmployer {
    Vector3 GetPositionForPerson(Villager p);
    bool IsOpen();
    void OnAssigned(Villager p);
    string GetUsedSkill();
}
