/*
 * Shared strings for the structured storage HTTP API: the JSON content type and part name, a base
 * path, and route pieces joined into full paths under "api". Unlike the project storage constants,
 * several pieces contain a slash themselves, which groups routes under transaction, schema and
 * data. These are const values, so they are copied into callers at compile time.
 */
namespace RALROVO.StructuredStorage.Shared
{
 public static class StructuredStorageConstants
 {
  public const string JsonContentType = "application/json";
  public const string JsonPartName = "jsonData";

  /// <summary>
  /// BasePath is not included in any of the API paths below.
  /// </summary>
  public const string BasePath = "structured-storage";
  public const string APIRootPath = "api";

  public const string APIPartPing = "ping";
  public const string APIPartLock = "lock";
  public const string APIPartUnlock = "unlock";
  /// <summary>
  /// The slash is part of the piece, so APIBeginTransaction becomes "api/transaction/begin".
  /// </summary>
  public const string APIPartBeginTransaction = "transaction/begin";
  public const string APIPartCommitTransaction = "transaction/commit";
  public const string APIPartRollbackTransaction = "transaction/rollback";
  public const string APIPartSetSchema = "schema/set";
  public const string APIPartSelect = "data/select";
  public const string APIPartInsert = "data/insert";
  public const string APIPartUpdate = "data/update";
  public const string APIPartDelete = "data/delete";

  public const string APIPing = APIRootPath + "/" + APIPartPing;
  public const string APILock = APIRootPath + "/" + APIPartLock;
  public const string APIUnlock = APIRootPath + "/" + APIPartUnlock;
  public const string APIBeginTransaction = APIRootPath + "/" + APIPartBeginTransaction;
  public const string APICommitTransaction = APIRootPath + "/" + APIPartCommitTransaction;
  public const string APIRollbackTransaction = APIRootPath + "/" + APIPartRollbackTransaction;
  public const string APISetSchema = APIRootPath + "/" + APIPartSetSchema;
  /// <summary>
  /// For example, APISelect is "api/data/select".
  /// </summary>
  public const string APISelect = APIRootPath + "/" + APIPartSelect;
  public const string APIInsert = APIRootPath + "/" + APIPartInsert;
  public const string APIUpdate = APIRootPath + "/" + APIPartUpdate;
  public const string APIDelete = APIRootPath + "/" + APIPartDelete;
 }
}
