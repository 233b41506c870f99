// Namespaces the usings of AreaParameterUtil and ZoneStorageEx name; the classes they use from
// them stand in XLabUtil, XLoader and ZoneApp.
namespace NorvaNor.SqlMigrations { }
namespace NorvaNor.MultiXWorker { }
namespace XLabUtil.Geom { }
