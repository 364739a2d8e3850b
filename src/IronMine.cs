using UnityEngine;

/// <summary>
/// Mine beside an iron deposit: its workers fill the ore stack each yield cycle, and it halts
/// while the stack is full.
/// </summary>
public class IronMine : ProducerBase
{
    [System.Serializable]
    public class IronMineSaveData : SaveClass<IronMine, IronMineSaveData>
    {
        int ore;

        public override IronMineSaveData Pack(IronMine obj)
        {
            ore = obj.resourceStack.Count();
            return this;
        }

        public override IronMine Unpack(IronMine obj)
        {
            obj.resourceStack.Clear();
            obj.resourceStack.Add(ore);
            return obj;
        }
    }
}
