using System;
using System.Collections.Generic;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Permissions;

namespace RALROVO.Domain2.Shared.RemoteData
{
  #region GetDomainInfo
  /// <summary>
  /// Имя домена указываются только в случае, когда требуется создать сводную информацию по доступным доменам для текущего пользователя
  /// В противном случае можно отправлять Name. Заметим, что не все домены поддерживают метод Name, например, опубликованный извне домен
  /// </summary>
  public class GetDomainInfoRequest : RequestMessageBase
  {
    /// <summary>
    /// Guid может отсутствовать только в случае, когда требуется вернуть всю доступную внемешней системе информацио по доменам
    /// </summary>
    public Guid? Guid { get; set; }

    public List<KeyValuePair<string, object>> Filter { get; set; }
    public List<KeyValuePair<string, object>> OrderBy { get; set; }
    /// <summary>
    /// PageFrom and PageTo are unsigned, so negative page bounds cannot be sent; null means no
    /// paging was asked for.
    /// </summary>
    public uint? PageFrom { get; set; }
    public uint? PageTo { get; set; }

    /// <summary>
    /// Each Including... flag is nullable so "not sent" can be told apart from an explicit false.
    /// </summary>
    public bool? IncludingAddressInfo { get; set; }
    public bool? IncludingContactInfo { get; set; }
    public bool? IncludingAdminInfo { get; set; }
    public bool? IncludingTrustServerConfig { get; set; }
    public bool? IncludingAuthInfoPolicy { get; set; }
    public bool? IncludingDomainLimitations { get; set; }

    public GetDomainInfoRequest()
      : base()
    {
    }

    public GetDomainInfoRequest(RequestMessageBase otherReq)
      : base(otherReq)
    {
      // The 'as' cast means a base RequestMessageBase, or a request of another type, copies only
      // the base fields and leaves every domain-specific filter null.
      GetDomainInfoRequest otherReqNew = otherReq as GetDomainInfoRequest;
      if (otherReqNew != null)
      {
        this.Guid = otherReqNew.Guid;
        // Filter and OrderBy lists are shared with the source request, not copied.
        this.Filter = otherReqNew.Filter;
        this.OrderBy = otherReqNew.OrderBy;
        this.PageFrom = otherReqNew.PageFrom;
        this.PageTo = otherReqNew.PageTo;
        this.IncludingAddressInfo = otherReqNew.IncludingAddressInfo;
        this.IncludingContactInfo = otherReqNew.IncludingContactInfo;
        this.IncludingAdminInfo = otherReqNew.IncludingAdminInfo;
        this.IncludingTrustServerConfig = otherReqNew.IncludingTrustServerConfig;
        this.IncludingAuthInfoPolicy = otherReqNew.IncludingAuthInfoPolicy;
        this.IncludingDomainLimitations = otherReqNew.IncludingDomainLimitations;
      }
    }
  }

  /// <summary>
  /// Нахождение информации о домене. Если не найден, то ошибка Domain not found (Guid="")
  /// Может быть Permission denied, если вызывающий пользователь не является операционистом / сотрудником техподдержки домена и не является администратором целевого домена
  /// Не ExternalUser - т.к. получаем данные по целевому домену
  /// </summary>
  public class GetDomainInfoResponse : ResponseMessageBase
  {
    /// <summary>
    /// Each array element holds one domain as a key/value list; the array is null until one of the
    /// Set methods is called, and both getters then return null.
    /// </summary>
    internal List<KeyValuePair<string, object>>[] DomainInfo { get; set; }

    public GetDomainInfoResponse()
      : base()
    {
    }

    public GetDomainInfoResponse(GetDomainInfoResponse otherResp)
      : base(otherResp)
    {
      this.DomainInfo = otherResp.DomainInfo;
    }
    
    /// <summary>
    /// Returns the stored array itself, not a copy, so changes made by the caller show up in this
    /// response.
    /// </summary>
    public List<KeyValuePair<string, object>>[] GetDomainInfoRaw()
    {
      return this.DomainInfo;
    }
             
    /// <summary>
    /// 1. Проверка прав с целью недопущения нарушения информационной безопасности
    /// 2. По конечному контексту вычисление набора полей, кот. будут секретными и будут зашифрованы по переданному сеансовому ключу
    /// </summary>
    public DomainInfoFull[] GetDomainInfo_CheckPermission(UserInfoBase user, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
    {
      // Guarding here keeps a response with no domains from reaching the unwrap helper; callers
      // get null rather than an empty array.
      if (this.DomainInfo != null)
      {
        return MessageBaseHelpers.UnwrapKVData_CheckPermission<DomainInfoFull>(this.DomainInfo, user, type, context, domainObjectOwner, userObjectOwner);
      }
      return null;
    }

    /// <summary>
    /// 1. По конечному контексту вычисление набора полей, кот. будут секретными и будут зашифрованы по переданному сеансовому ключу
    /// </summary>
    public DomainInfoFull[] GetDomainInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
    {
      if (this.DomainInfo != null)
      {
        // forceAllKeys defaults to true in every unchecked getter here.
        return MessageBaseHelpers.UnwrapKVData<DomainInfoFull>(this.DomainInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
      }
      return null;
    }

    public void SetDomainInfo_CheckPermission(DomainInfoFull[] domainInfo, UserInfoBase user, PermissionDataKeys.PermissionTypes type, out bool filledPartly, PermissionDataKeys.PermissionContext? context = null, bool throwNoDataRightsExceptionOnFirstOccurence = false)
    {
      filledPartly = false;
      // Resetting filledPartly first is redundant because the out argument must be assigned by the
      // callee anyway; only this setter passes the caller's
      // throwNoDataRightsExceptionOnFirstOccurence (default false), while the single-object
      // setters always pass true.
      this.DomainInfo = MessageBaseHelpers.WrapKVData_CheckPermission<DomainInfoFull>(domainInfo, user, type, out filledPartly, context, throwNoDataRightsExceptionOnFirstOccurence);
    }

    public void SetDomainInfo(DomainInfoFull[] domainInfo)
    {
      // Wraps without any permission filtering, so only data already checked, or meant for every
      // reader, should go through this method.
      this.DomainInfo = MessageBaseHelpers.WrapKVData<DomainInfoFull>(domainInfo, true);
    }
  }

  /// <summary>
  /// См. запрос
  /// </summary>
  public class SetDomainRequest : RequestMessageBase
  {
    /// <summary>
    /// Тип операции: 1 - добавление, 2 - изменение
    /// </summary>
    public uint? OperType { get; set; }

    /// <summary>
    /// Guid домена: обязателен для изменения
    /// </summary>
    public Guid? Guid { get; set; }

    /// <summary>
    /// Holds the domain as key/value pairs; it is internal, so callers use the Get/Set methods
    /// rather than touching the list directly.
    /// </summary>
    internal List<KeyValuePair<string, object>> DomainInfo { get; set; }
    
    public SetDomainRequest()
    : base()
    {
    }

    public SetDomainRequest(RequestMessageBase otherReq)
      : base(otherReq)
    {
      SetDomainRequest otherReqNew = otherReq as SetDomainRequest;
      if (otherReqNew != null)
      {
        this.OperType = otherReqNew.OperType;
        this.Guid = otherReqNew.Guid;
        // The key/value list is shared with the source request, not copied.
        this.DomainInfo = otherReqNew.DomainInfo;
      }
    }

    /// <summary>
    /// Returns the stored list itself, so edits by the caller change this request.
    /// </summary>
    public List<KeyValuePair<string, object>> GetDomainInfoRaw()
    {
      return this.DomainInfo;
    }

    /// <summary>
    /// 1. Проверка прав с целью недопущения нарушения информационной безопасности
    /// 2. По конечному контексту вычисление набора полей, кот. будут секретными и будут зашифрованы по переданному сеансовому ключу
    /// </summary>
    public DomainInfoFull GetDomainInfo_CheckPermission(UserInfoBase user, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
    {
      if (this.DomainInfo != null)
      {
        return MessageBaseHelpers.UnwrapKVData_CheckPermission<DomainInfoFull>(this.DomainInfo, user, type, context, domainObjectOwner, userObjectOwner);
      }
      return null;
    }

    /// <summary>
    /// 1. По конечному контексту вычисление набора полей, кот. будут секретными и будут зашифрованы по переданному сеансовому ключу
    /// </summary>
    public DomainInfoFull GetDomainInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
    {
      if (this.DomainInfo != null)
      {
        return MessageBaseHelpers.UnwrapKVData<DomainInfoFull>(this.DomainInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
      }
      return null;
    }
    
    public void SetDomainInfo_CheckPermission(DomainInfoFull domainInfo, UserInfoBase user, PermissionDataKeys.PermissionTypes type, out bool filledPartly, PermissionDataKeys.PermissionContext? context = null)
    {
      filledPartly = false;
      // Always passes true for throwing on the first field without rights, so a caller lacking
      // access to any field gets an exception rather than a partly filled request.
      this.DomainInfo = MessageBaseHelpers.WrapKVData_CheckPermission<DomainInfoFull>(domainInfo, user, type, out filledPartly, context, true);
    }

    public void SetDomainInfo(DomainInfoFull domainInfo)
    {
      // Unchecked wrap; the second argument is true in every unchecked setter in this file.
      this.DomainInfo = MessageBaseHelpers.WrapKVData<DomainInfoFull>(domainInfo, true);
    }
  }

  /// <summary>
  /// Ответ на добавление если Guid OK, то добавили. Или операцию попытались. Не отображаем поле Domain.DomainAdminInfo.TemporaryPasswordInfo для внешних пользователей
  /// </summary>
  public class SetDomainResponse : ResponseMessageBase
  {
    public SetDomainResponse()
      : base()
    {
    }

    public SetDomainResponse(SetDomainResponse otherResp)
      : base(otherResp)
    {      
    }
  }
  #endregion  

  #region RegisterDomain_phase1, RegisterDomain_phase2
  /// <summary>
  /// Параметры подтверждения доступны и высылаются только для администратора указанного в поле Admin
  /// </summary>
  public class RegisterDomain_phase1_Request : RequestMessageBase
  {
    /// <summary>
    /// This list is filled through SetDomainInfo or SetDomainInfo_CheckPermission and is null until
    /// one of them is called.
    /// </summary>
    internal List<KeyValuePair<string, object>> DomainInfo { get; set; }
    /// <summary>
    /// Базовый URL для формирования ссылки
    /// Пример 1: (внутренний пользователь) UrlBase = <PublicServerHost>:<Port>/<idRelURL>/DataWorkerForDomains?method=RegisterDomain_phase2&Parameters= ...
    /// Пример 2: (внешний пользователь) UrlBase = <PublicServerHost>:<Port>/<idRelURL>/DataWorkerForExternalCommunication?method=RegisterDomain_phase2&Parameters= ...
    /// </summary>
    public string UrlBase { get; set; }

    /// <summary>
    /// С какой темой отравить письмо
    /// </summary>
    public string MessageSubject { get; set; }
    /// <summary>
    /// С каким телом отравить письмо (в формате Rich Text). Если пуст, то формируется дефолтное тело
    /// </summary>
    public string MessageBody { get; set; }
    /// <summary>
    /// В каком формате HTML, RTF, Text
    /// </summary>
    public string MessageType { get; set; }

    public RegisterDomain_phase1_Request()
      : base()
    {
    }

    public RegisterDomain_phase1_Request(RequestMessageBase otherReq)
      : base(otherReq)
    {
      RegisterDomain_phase1_Request otherReqNew = otherReq as RegisterDomain_phase1_Request;
      if (otherReqNew != null)
      {
        // The list reference is shared with the source request.
        this.DomainInfo = otherReqNew.DomainInfo;
        this.UrlBase = otherReqNew.UrlBase;
        this.MessageSubject = otherReqNew.MessageSubject;
        this.MessageBody = otherReqNew.MessageBody;
        this.MessageType = otherReqNew.MessageType;
      }
    }

    public List<KeyValuePair<string, object>> GetDomainInfoRaw()
    {
      return this.DomainInfo;
    }

    /// <summary>
    /// 1. Проверка прав с целью недопущения нарушения информационной безопасности
    /// 2. По конечному контексту вычисление набора полей, кот. будут секретными и будут зашифрованы по переданному сеансовому ключу
    /// </summary>
    public DomainInfoFull GetDomainInfo_CheckPermission(UserInfoBase user, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
    {
      if (this.DomainInfo != null)
      {
        return MessageBaseHelpers.UnwrapKVData_CheckPermission<DomainInfoFull>(this.DomainInfo, user, type, context, domainObjectOwner, userObjectOwner);
      }
      return null;
    }

    /// <summary>
    /// 1. По конечному контексту вычисление набора полей, кот. будут секретными и будут зашифрованы по переданному сеансовому ключу
    /// </summary>
    public DomainInfoFull GetDomainInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
    {
      if (this.DomainInfo != null)
      {
        return MessageBaseHelpers.UnwrapKVData<DomainInfoFull>(this.DomainInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
      }
      return null;
    }

    public void SetDomainInfo_CheckPermission(DomainInfoFull domainInfo, UserInfoBase user, PermissionDataKeys.PermissionTypes type, out bool filledPartly, PermissionDataKeys.PermissionContext? context = null)
    {
      filledPartly = false;
      // As in SetDomainRequest, the first field without rights throws instead of being silently
      // dropped.
      this.DomainInfo = MessageBaseHelpers.WrapKVData_CheckPermission<DomainInfoFull>(domainInfo, user, type, out filledPartly, context, true);
    }

    public void SetDomainInfo(DomainInfoFull domainInfo)
    {
      this.DomainInfo = MessageBaseHelpers.WrapKVData<DomainInfoFull>(domainInfo, true);
    }
  }

  public class RegisterDomain_phase1_Response : ResponseMessageBase
  {
    /// <summary>
    /// Время, до которого валидно подтверждение письмо регистрации, в UTC
    /// </summary>
    public DateTime LinkValidTo { get; set; }

    public RegisterDomain_phase1_Response()
      : base()
    {
    }

    public RegisterDomain_phase1_Response(RegisterDomain_phase1_Response otherResp)
      : base(otherResp)
    {
      // The expiry is a non-nullable DateTime; a response built with the default constructor
      // carries DateTime.MinValue until it is set.
      this.LinkValidTo= otherResp.LinkValidTo;
    }
  }

  public class RegisterDomain_phase2_Request : RequestMessageBase
  {
    /// <summary>
    /// The confirmation code arrives as a plain string; this class does not check its format.
    /// </summary>
    public string Code { get; set; }

    internal List<KeyValuePair<string, object>> DomainAdminNewAuthInfo { get; set; }

    public RegisterDomain_phase2_Request()
      : base()
    {
    }

    public RegisterDomain_phase2_Request(RequestMessageBase otherReq)
      : base(otherReq)
    {
      RegisterDomain_phase2_Request otherReqNew = otherReq as RegisterDomain_phase2_Request;
      if (otherReqNew != null)
      {
        this.Code = otherReqNew.Code;
        // The auth-info list is shared with the source request, not copied.
        this.DomainAdminNewAuthInfo = otherReqNew.DomainAdminNewAuthInfo;      
      }
    }

    public List<KeyValuePair<string, object>> GetDomainAdminNewAuthInfoRaw()
    {
      return this.DomainAdminNewAuthInfo;
    }

    /// <summary>
    /// 1. Проверка прав с целью недопущения нарушения информационной безопасности
    /// 2. По конечному контексту вычисление набора полей, кот. будут секретными и будут зашифрованы по переданному сеансовому ключу
    /// </summary>
    public AuthInfo GetDomainAdminNewAuthInfo_CheckPermission(UserInfoBase user, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
    {
      // Unlike the other getters in this file, there is no null check on DomainAdminNewAuthInfo
      // here, so whatever UnwrapKVData_CheckPermission does with a null list decides the result
      // when phase 2 arrives without new auth info.
      return MessageBaseHelpers.UnwrapKVData_CheckPermission<AuthInfo>(this.DomainAdminNewAuthInfo, user, type, context, domainObjectOwner, userObjectOwner);
    }

    /// <summary>
    /// 1. По конечному контексту вычисление набора полей, кот. будут секретными и будут зашифрованы по переданному сеансовому ключу
    /// </summary>
    public AuthInfo GetDomainAdminNewAuthInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
    {
      // No null guard here either: a null DomainAdminNewAuthInfo is passed straight to
      // UnwrapKVData, unlike the DomainInfo, ContactInfo and AddressInfo getters, which return
      // null early.
      return MessageBaseHelpers.UnwrapKVData<AuthInfo>(this.DomainAdminNewAuthInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
    }

    public void SetDomainAdminNewAuthInfo_CheckPermission(AuthInfo domainAdminNewAuthInfo, UserInfoBase user, PermissionDataKeys.PermissionTypes type, out bool filledPartly, PermissionDataKeys.PermissionContext? context = null)
    {
      filledPartly = false;
      // The first inaccessible auth field throws; filledPartly is reset beforehand but ends up
      // with whatever the helper assigns.
      this.DomainAdminNewAuthInfo = MessageBaseHelpers.WrapKVData_CheckPermission<AuthInfo>(domainAdminNewAuthInfo, user, type, out filledPartly, context, true);
    }

    public void SetDomainAdminNewAuthInfo(AuthInfo domainAdminNewAuthInfo)
    {
      this.DomainAdminNewAuthInfo = MessageBaseHelpers.WrapKVData<AuthInfo>(domainAdminNewAuthInfo, true);
    }
  }

  public class RegisterDomain_phase2_Response : ResponseMessageBase
  {
    public RegisterDomain_phase2_Response()
      : base()
    {
    }

    /// <summary>
    /// The parameter type is ResetPassword_phase2_Response, not RegisterDomain_phase2_Response, so
    /// this copy constructor accepts any ResetPassword_phase2_Response and copies only the
    /// base-class fields; RegisterDomain_phase2_Response has no fields of its own to copy.
    /// </summary>
    public RegisterDomain_phase2_Response(ResetPassword_phase2_Response otherResp)
      : base(otherResp)
    {
    }
  }
  #endregion

  #region DeleteDomain
  public class DeleteDomainRequest : RequestMessageBase
  {
    /// <summary>
    /// Guid is non-nullable here, so an unset request carries Guid.Empty rather than null.
    /// </summary>
    public Guid Guid { get; set; }

    public DeleteDomainRequest()
      : base()
    {
    }

    public DeleteDomainRequest(RequestMessageBase otherReq)
      : base(otherReq)
    {
      DeleteDomainRequest otherReqNew = otherReq as DeleteDomainRequest;
      if (otherReqNew != null)
      {
        // Only copied when the source is also a DeleteDomainRequest; otherwise Guid stays
        // Guid.Empty.
        this.Guid = otherReqNew.Guid;
      }
    }
  }

  public class DeleteDomainResponse : ResponseMessageBase
  {
    public DeleteDomainResponse()
      : base()
    {
    }

    public DeleteDomainResponse(DeleteDomainResponse otherResp)
      : base(otherResp)
    {
    }
  }
  #endregion 

  #region SetContactInfo, DeleteContactInfo, SetAddressInfo, DeleteAddressInfo
  /// <summary>
  /// См. запрос
  /// </summary>
  public class SetContactInfoRequest : RequestMessageBase
  {
    /// <summary>
    /// Тип операции: 1 - добавление, 2 - изменение
    /// </summary>
    public uint OperType { get; set; }

    /// <summary>
    /// Guid является обязательным в случае операции изменения, а в случае добавления идентификатор получается внутри системы - его в запросе указывать не надо
    /// </summary>
    public Guid? Guid { get; set; }
    /// <summary>
    /// Guid домена обязателен
    /// </summary>
    public Guid Domain { get; set; }

    /// <summary>
    /// Null until a Set method runs; both getters then return null.
    /// </summary>
    internal List<KeyValuePair<string, object>> ContactInfo { get; set; }
    
    public SetContactInfoRequest()
      : base()
    {
    }

    public SetContactInfoRequest(RequestMessageBase otherReq)
      : base(otherReq)
    {
      SetContactInfoRequest otherReqNew = otherReq as SetContactInfoRequest;
      if (otherReqNew != null)
      {
        this.OperType = otherReqNew.OperType;
        this.Guid = otherReqNew.Guid;
        this.Domain = otherReqNew.Domain;
        // ContactInfo is shared with the source request by reference.
        this.ContactInfo = otherReqNew.ContactInfo;
      }
    }

    public List<KeyValuePair<string, object>> GetContactInfoRaw()
    {
      return this.ContactInfo;
    }

    /// <summary>
    /// 1. Проверка прав с целью недопущения нарушения информационной безопасности
    /// 2. По конечному контексту вычисление набора полей, кот. будут секретными и будут зашифрованы по переданному сеансовому ключу
    /// </summary>
    public ContactInfo GetContactInfo_CheckPermission(UserInfoBase user, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
    {
      if (this.ContactInfo != null)
      {
        return MessageBaseHelpers.UnwrapKVData_CheckPermission<ContactInfo>(this.ContactInfo, user, type, context, domainObjectOwner, userObjectOwner);
      }
      return null;
    }

    /// <summary>
    /// 1. По конечному контексту вычисление набора полей, кот. будут секретными и будут зашифрованы по переданному сеансовому ключу
    /// </summary>
    public ContactInfo GetContactInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
    {
      if (this.ContactInfo != null)
      {
        return MessageBaseHelpers.UnwrapKVData<ContactInfo>(this.ContactInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
      }
      return null;
    }

    public void SetContactInfo_CheckPermission(ContactInfo contactInfo, UserInfoBase user, PermissionDataKeys.PermissionTypes type, out bool filledPartly, PermissionDataKeys.PermissionContext? context = null)
    {
      filledPartly = false;
      // Throws on the first field the user has no rights to, with the same rule as the other
      // single-object request setters.
      this.ContactInfo = MessageBaseHelpers.WrapKVData_CheckPermission<ContactInfo>(contactInfo, user, type, out filledPartly, context, true);
    }

    public void SetContactInfo(ContactInfo contactInfo)
    {
      this.ContactInfo = MessageBaseHelpers.WrapKVData<ContactInfo>(contactInfo, true);
    }
  }

  public class SetContactInfoResponse : ResponseMessageBase
  {
    public SetContactInfoResponse()
      : base()
    {
    }

    public SetContactInfoResponse(SetContactInfoResponse otherResp)
      : base(otherResp)
    {
    }
  }

  public class DeleteContactInfoRequest : RequestMessageBase
  {
    public Guid Guid { get; set; }
    /// <summary>
    /// Both identifiers are non-nullable, so any that is left unset travels as Guid.Empty.
    /// </summary>
    public Guid Domain { get; set; }

    public DeleteContactInfoRequest()
      : base()
    {
    }

    public DeleteContactInfoRequest(RequestMessageBase otherReq)
      : base(otherReq)
    {
      DeleteContactInfoRequest otherReqNew = otherReq as DeleteContactInfoRequest;
      if (otherReqNew != null)
      {
        this.Guid = otherReqNew.Guid;
        this.Domain = otherReqNew.Domain;
      }
    }
  }

  public class DeleteContactInfoResponse : ResponseMessageBase
  {
    public DeleteContactInfoResponse()
      : base()
    {
    }

    public DeleteContactInfoResponse(DeleteContactInfoResponse otherResp)
      : base(otherResp)
    {
    }
  }

  /// <summary>
  /// См. запрос
  /// </summary>
  public class SetAddressInfoRequest : RequestMessageBase
  {
    /// <summary>
    /// Тип операции: 1 - добавление, 2 - изменение
    /// </summary>
    public uint OperType { get; set; }

    /// <summary>
    /// Guid является обязательным в случае операции изменения, а в случае добавления идентификатор получается внутри системы - его в запросе указывать не надо
    /// </summary>
    public Guid? Guid { get; set; }
    /// <summary>
    /// Guid домена обязателен
    /// </summary>
    public Guid Domain { get; set; }

    /// <summary>
    /// Null until a Set method runs; both getters then return null.
    /// </summary>
    internal List<KeyValuePair<string, object>> AddressInfo { get; set; }

    public SetAddressInfoRequest()
      : base()
    {
    }

    public SetAddressInfoRequest(RequestMessageBase otherReq)
      : base(otherReq)
    {
      SetAddressInfoRequest otherReqNew = otherReq as SetAddressInfoRequest;
      if (otherReqNew != null)
      {
        this.OperType = otherReqNew.OperType;
        this.Guid = otherReqNew.Guid;
        this.Domain = otherReqNew.Domain;
        // AddressInfo is shared with the source request by reference.
        this.AddressInfo = otherReqNew.AddressInfo;
      }
    }
    
    public List<KeyValuePair<string, object>> GetAddressInfoRaw()
    {
      return this.AddressInfo;
    }

    /// <summary>
    /// 1. Проверка прав с целью недопущения нарушения информационной безопасности
    /// 2. По конечному контексту вычисление набора полей, кот. будут секретными и будут зашифрованы по переданному сеансовому ключу
    /// </summary>
    public AddressInfo GetAddressInfo_CheckPermission(UserInfoBase user, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
    {
      if (this.AddressInfo != null)
      {
        return MessageBaseHelpers.UnwrapKVData_CheckPermission<AddressInfo>(this.AddressInfo, user, type, context, domainObjectOwner, userObjectOwner);
      }
      return null;
    }

    /// <summary>
    /// 1. По конечному контексту вычисление набора полей, кот. будут секретными и будут зашифрованы по переданному сеансовому ключу
    /// </summary>
    public AddressInfo GetAddressInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
    {
      if (this.AddressInfo != null)
      {
        return MessageBaseHelpers.UnwrapKVData<AddressInfo>(this.AddressInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
      }
      return null;
    }

    public void SetAddressInfo_CheckPermission(AddressInfo addressInfo, UserInfoBase user, PermissionDataKeys.PermissionTypes type, out bool filledPartly, PermissionDataKeys.PermissionContext? context = null)
    {
      filledPartly = false;
      // Throws on the first field the user has no rights to, with the same rule as the contact
      // setter.
      this.AddressInfo = MessageBaseHelpers.WrapKVData_CheckPermission<AddressInfo>(addressInfo, user, type, out filledPartly, context, true);
    }

    public void SetAddressInfo(AddressInfo addressInfo)
    {
      this.AddressInfo = MessageBaseHelpers.WrapKVData<AddressInfo>(addressInfo, true);
    }
  }

  public class SetAddressInfoResponse : ResponseMessageBase
  {
    public SetAddressInfoResponse()
      : base()
    {
    }

    public SetAddressInfoResponse(SetAddressInfoResponse otherResp)
      : base(otherResp)
    {
    }
  }

  public class DeleteAddressInfoRequest : RequestMessageBase
  {
    public Guid Guid { get; set; }
    /// <summary>
    /// Both identifiers are non-nullable, so any that is left unset travels as Guid.Empty.
    /// </summary>
    public Guid Domain { get; set; }

    public DeleteAddressInfoRequest()
      : base()
    {
    }

    public DeleteAddressInfoRequest(RequestMessageBase otherReq)
      : base(otherReq)
    {
      DeleteAddressInfoRequest otherReqNew = otherReq as DeleteAddressInfoRequest;
      if (otherReqNew != null)
      {
        this.Guid = otherReqNew.Guid;
        this.Domain = otherReqNew.Domain;
      }
    }
  }

  public class DeleteAddressInfoResponse : ResponseMessageBase
  {
    public DeleteAddressInfoResponse()
      : base()
    {
    }

    public DeleteAddressInfoResponse(DeleteAddressInfoResponse otherResp)
      : base(otherResp)
    {
    }
  }
  #endregion SetContactInfo, DeleteContactInfo, SetAddressInfo, DeleteAddressInfo

  #region GetDomainExternalUsers
  /// <summary>
  /// Получение всех внешних пользователей связанных с текущим пользователем через службу Directory. Ошибка в случае, если пользователь не является операционистом (или СТП)
  /// Если не указан Domain, то все
  /// </summary>
  public class GetDomainExternalUsersRequest : RequestMessageBase
  {
    /// <summary>
    /// Null means all domains, as the class summary states.
    /// </summary>
    public Guid? Domain { get; set; }
    /// <summary>
    /// Включение информации в ответ об имеющихся у внешнего пользователя разрешений на указанный домен (Domain)
    /// </summary>
    public bool? IncludingPermissionInfoForDomain { get; set; }

    public bool? IncludingUserInfoDetail { get; set; }

    /// <summary>
    /// Copied by reference in the copy constructor; the array is shared with the source request.
    /// </summary>
    public string[] AppNames { get; set; }

    public GetDomainExternalUsersRequest()
      : base()
    {
    }

    public GetDomainExternalUsersRequest(RequestMessageBase otherReq)
      : base(otherReq)
    {
      GetDomainExternalUsersRequest otherReqNew = otherReq as GetDomainExternalUsersRequest;
      if (otherReqNew != null)
      {
        this.Domain = otherReqNew.Domain;
        this.IncludingPermissionInfoForDomain = otherReqNew.IncludingPermissionInfoForDomain;
        this.IncludingUserInfoDetail = otherReqNew.IncludingUserInfoDetail;
        // The AppNames array is shared, not cloned.
        this.AppNames = otherReqNew.AppNames;
      }
    }
  }

  /// <summary>
  /// Полный перечень внешних пользователей с различной степенью детализации (см. ExtUsersFromDomainRole.PermissionInfoForUser.Permission)
  /// </summary>
  public class GetDomainExternalUsersResponse : ResponseMessageBase
  {
    /// <summary>
    /// Пользователи созданные в рамках роли для домена (руководитель, помощник руководителя, исполнитель, помощник исполнителя и т.д.)
    /// Примечание: пользователи с UserStatus = Archive и Blocked здесь не пойдут
    /// </summary>
    internal List<KeyValuePair<string, object>>[] ExtUsersFromDomainRole
    {
      get
      {
        // Reading and writing go through the inner response, so this property and
        // GetExtUsersFromDomainRoleRaw always return the same array.
        return this.m_ExtUsersFromDomainRole_Internal.GetUserInfoRaw();
      }
      set
      {
        // Assigning the raw array bypasses SetUserInfo_CheckPermission, so no permission filtering
        // is applied on this path.
        this.m_ExtUsersFromDomainRole_Internal.UserInfo = value;
      }
    }

    /// <summary>
    /// Пользователи из группы, в которой имеют разрешения на указанный в запросе домен
    /// </summary>
    internal List<KeyValuePair<string, object>>[] ExtUsersFromDomainGroup
    {
      get
      {
        // Backed by the separate group wrapper; role and group lists never share storage within
        // one instance.
        return this.m_ExtUsersFromDomainGroup_Internal.GetUserInfoRaw();
      }
      set
      {
        // As with the role list, a raw assignment skips the permission check that
        // SetExtUsersFromDomainGroup_CheckPermission applies.
        this.m_ExtUsersFromDomainGroup_Internal.UserInfo = value;
      }
    }

    /// <summary>
    /// Both wrappers are created eagerly, so the ExtUsersFrom... properties and getters never hit a
    /// null wrapper, even on a response built with the default constructor; only the wrapped arrays
    /// may be null.
    /// </summary>
    private GetUserBaseInfoResponse m_ExtUsersFromDomainRole_Internal = new GetUserBaseInfoResponse();
    private GetUserBaseInfoResponse m_ExtUsersFromDomainGroup_Internal = new GetUserBaseInfoResponse();

    public GetDomainExternalUsersResponse()
      : base()
    {
    }

    public GetDomainExternalUsersResponse(GetDomainExternalUsersResponse otherResp)
      : base(otherResp)
    {
      // The two inner GetUserBaseInfoResponse objects are shared by reference, not cloned, so a
      // later SetExtUsersFrom... call on either copy changes the user lists seen by both.
      this.m_ExtUsersFromDomainRole_Internal = otherResp.m_ExtUsersFromDomainRole_Internal;
      this.m_ExtUsersFromDomainGroup_Internal = otherResp.m_ExtUsersFromDomainGroup_Internal;
    }

    public List<KeyValuePair<string, object>>[] GetExtUsersFromDomainRoleRaw()
    {
      return this.m_ExtUsersFromDomainRole_Internal.GetUserInfoRaw();
    }

    public List<KeyValuePair<string, object>>[] GetExtUsersFromDomainGroupRaw()
    {
      return this.m_ExtUsersFromDomainGroup_Internal.GetUserInfoRaw();
    }

    /// <summary>
    /// 1. Проверка прав с целью недопущения нарушения информационной безопасности
    /// 2. По конечному контексту вычисление набора полей, кот. будут секретными и будут зашифрованы по переданному сеансовому ключу
    /// </summary>
    public UserInfoBase[] GetExtUsersFromDomainRole_CheckPermission(UserInfoBase user, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
    {
      return this.m_ExtUsersFromDomainRole_Internal.GetUserInfo_CheckPermission(user, type, context, domainObjectOwner, userObjectOwner);
    }

    /// <summary>
    /// 1. Проверка прав с целью недопущения нарушения информационной безопасности
    /// 2. По конечному контексту вычисление набора полей, кот. будут секретными и будут зашифрованы по переданному сеансовому ключу
    /// </summary>
    public UserInfoBase[] GetExtUsersFromDomainGroup_CheckPermission(UserInfoBase user, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
    {
      return this.m_ExtUsersFromDomainGroup_Internal.GetUserInfo_CheckPermission(user, type, context, domainObjectOwner, userObjectOwner);
    }

    /// <summary>
    /// 1. По конечному контексту вычисление набора полей, кот. будут секретными и будут зашифрованы по переданному сеансовому ключу
    /// </summary>
    public UserInfoBase[] GetExtUsersFromDomainRole(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
    {
      return this.m_ExtUsersFromDomainRole_Internal.GetUserInfo(domainObjectOwner, userObjectOwner, forceAllKeys);
    }

    /// <summary>
    /// 1. По конечному контексту вычисление набора полей, кот. будут секретными и будут зашифрованы по переданному сеансовому ключу
    /// </summary>
    public UserInfoBase[] GetExtUsersFromDomainGroup(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
    {
      return this.m_ExtUsersFromDomainGroup_Internal.GetUserInfo(domainObjectOwner, userObjectOwner, forceAllKeys);
    }

    public void SetExtUsersFromDomainRole_CheckPermission(UserInfoBase[] userInfo, UserInfoBase authUser, PermissionDataKeys.PermissionTypes type, out bool filledPartly, PermissionDataKeys.PermissionContext? context = null)
    {
      // filledPartly is assigned by the inner response, not reset here first, so its value comes
      // entirely from SetUserInfo_CheckPermission.
      this.m_ExtUsersFromDomainRole_Internal.SetUserInfo_CheckPermission(userInfo, authUser, type, out filledPartly, context);
    }

    public void SetExtUsersFromDomainGroup_CheckPermission(UserInfoBase[] userInfo, UserInfoBase authUser, PermissionDataKeys.PermissionTypes type, out bool filledPartly, PermissionDataKeys.PermissionContext? context = null)
    {
      // Same as the role setter: filledPartly is set only by the inner response.
      this.m_ExtUsersFromDomainGroup_Internal.SetUserInfo_CheckPermission(userInfo, authUser, type, out filledPartly, context);
    }

    public void SetExtUsersFromDomainRole(UserInfoBase[] userInfo)
    {
      this.m_ExtUsersFromDomainRole_Internal.SetUserInfo(userInfo);
    }

    public void SetExtUsersFromDomainGroup(UserInfoBase[] userInfo)
    {
      this.m_ExtUsersFromDomainGroup_Internal.SetUserInfo(userInfo);
    }
  }

  /// <summary>
  /// Полный перечень внешних пользователей с различной степенью детализации (см. ExtUsersFromDomainRole.PermissionInfoForUser.Permission)
  /// Версия 2
  /// </summary>
  public class GetDomainExternalUsersVer2Request : RequestMessageBase
  {
    /// <summary>
    /// Null means all domains, as for the version 1 request.
    /// </summary>
    public Guid? Domain { get; set; }
    /// <summary>
    /// Включение информации в ответ об имеющихся у внешнего пользователя разрешений на указанный домен (Domain)
    /// </summary>
    public bool? IncludingPermissionInfoForDomain { get; set; }
    /// <summary>
    /// Включение в ответ информации об основных атрибутах пользователей (в ответе: GetDomainExternalUsersVer2Response.ExtUsersFromDomainRole.UserInfo)
    /// </summary>
    public bool? IncludingUserInfoDetail { get; set; }

    /// <summary>
    /// Включение в ответ информации об группах пользователей для домена указанных в запросе параметров
    /// </summary>
    public bool? IncludingGroupInfo { get; set; }

    /// <summary>
    /// включать только guid групп пользователей 
    /// </summary>
    public bool? IncludingGroupGuidsOnly { get; set; }

    /// <summary>
    /// Включение информации о группах пользователей и ролях имеющих или не имеющих доступ к домену IncludingGroupOrRoleResultType = Domains.PermissionType.Allow (по умолчанию) или Domains.PermissionType.Deny
    /// </summary>
    public uint? IncludingGroupsResultType { get; set; }

    public string[] AppNames { get; set; }


    public GetDomainExternalUsersVer2Request()
      : base()
    {
    }

    public GetDomainExternalUsersVer2Request(RequestMessageBase otherReq)
      : base(otherReq)
    {
      GetDomainExternalUsersVer2Request otherReqNew = otherReq as GetDomainExternalUsersVer2Request;
      if (otherReqNew != null)
      {
        this.Domain = otherReqNew.Domain;
        this.IncludingPermissionInfoForDomain = otherReqNew.IncludingPermissionInfoForDomain;
        this.IncludingUserInfoDetail = otherReqNew.IncludingUserInfoDetail;        
        this.IncludingGroupInfo = otherReqNew.IncludingGroupInfo;
        this.IncludingGroupGuidsOnly = otherReqNew.IncludingGroupGuidsOnly;
        this.IncludingGroupsResultType = otherReqNew.IncludingGroupsResultType;
        // The AppNames array is shared with the source request, not cloned.
        this.AppNames = otherReqNew.AppNames;
      }
    }
  }
  #endregion
}
