using UnityEngine;
using System.Collections.Generic;

//Something that has residents like an appartment
public interface IResidence {
    /// <summary>
    /// Get the position a person should go to as a resident
    /// </summary>
    Vector3 GetPositionForPerson(Villager p);
    /// <summary>
    /// Whether new residents may move in.
    /// </summary>
    bool Open();
    /// <summary>
    /// Free slots, which should not exceed GetTotalResidentialSlots.
    /// </summary>
    int GetAvailableResidentialSlots();
    int GetTotalResidentialSlots();
    void AddResident(Villager person);
    void RemoveResident(Villager person);
    int GetHappiness();
    List<Villager> GetResidents();
    float GetEstimatedTaxYield();
}
