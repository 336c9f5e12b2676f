// Stand-in for the SI.ControllerMode library (not available here): the controller family a
// cabinet is exported for.
namespace SI.ControllerMode
{
    public enum EquipmentConnectionMode
    {
        MX,
        CX
    }
}
