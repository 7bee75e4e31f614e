namespace VellaVo.ACADTools
{
    // Imported by C3DCorridors.cs (using static); nothing in them is used yet.
    public static class TransactionUtils { }
    public static class DatabaseUtils { }
}
