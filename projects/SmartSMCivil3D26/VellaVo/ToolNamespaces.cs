// Namespaces C3DPipeNetworks.cs imports; nothing in them is used yet.
namespace VellaVo.GeometryTools { }
namespace VellaVo.UtilityTools { }
