using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using MelveVo.Plugin.Marketplace.FnacDarty.Api;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using MelveVo.Plugin.Marketplace.FnacDarty.Logger;
using Nop.Services.Configuration;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

/// <summary>
/// Cliente HTTP de la API Seller XML de Fnac Darty: obtiene y guarda en memoria el token de autenticacion,
/// firma cada peticion con el y reintenta las consultas que fallan de forma transitoria.
/// </summary>
public partial class FnacDartyHttpClient
{
    #region Fields

    /// <summary>
    /// Logger del plugin. Los secretos (API key y token) se enmascaran antes de llegar aqui.
    /// </summary>
    protected readonly ZENDATRALogger _zendatraLogger;

    /// <summary>
    /// Cliente HTTP registrado en IoC (Microsoft.Extensions.Http).
    /// </summary>
    protected readonly HttpClient _httpClient;

    /// <summary>
    /// Servicio de configuracion: de aqui se lee showDebugInfo.
    /// </summary>
    protected readonly ISettingService _settingService;

    /// <summary>
    /// Cache de tokens vigentes por configuracion, compartida por todas las instancias.
    /// Clave = hash de URL + partner + tienda + API Key; valor = token + validez UTC + momento de emision.
    /// </summary>
    private static readonly ConcurrentDictionary<string, (string Token, DateTime ValidityUtc, DateTime IssuedUtc)> _tokens = new();

    /// <summary>
    /// Semaforo que serializa la autenticacion: evita que varias peticiones concurrentes pidan un token cada una.
    /// </summary>
    private static readonly SemaphoreSlim _tokenLock = new(1, 1);

    /// <summary>
    /// Lectura del ajuste de depuracion. Se conserva tras la primera lectura.
    /// </summary>
    private bool? _debugEnabled;

    #endregion

    #region Ctor

    public FnacDartyHttpClient(ZENDATRALogger zendatraLogger,
        HttpClient httpClient,
        ISettingService settingService)
    {
        //configure HttpClient
        httpClient.Timeout = Timeout.InfiniteTimeSpan; //manage timeouts per operation through the tokens
        httpClient.DefaultRequestHeaders.UserAgent.TryParseAdd(FnacDartyDefaults.UserAgent);
        httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/xml"));
        httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/xml"));

        _zendatraLogger = zendatraLogger;
        _httpClient = httpClient;
        _settingService = settingService;
    }

    #endregion

    #region Utilities

    [GeneratedRegex("(token=\"|<shop_partner_token>)([^\"<]*)(\"|</shop_partner_token>)")]
    private static partial Regex TokenRegex();

    [GeneratedRegex("(<key>)([^<]*)(</key>)", RegexOptions.IgnoreCase)]
    private static partial Regex KeyRegex();

    [GeneratedRegex("^\\s*(<\\?xml[^>]*encoding=[\"'])utf-16([\"'])", RegexOptions.IgnoreCase)]
    private static partial Regex Utf16DeclarationRegex();

    /// <summary>
    /// Enmascara un secreto (API Key o token) antes de escribirlo en el log.
    /// </summary>
    /// <param name="secret">Secreto que se desea enmascarar.</param>
    public static string Mask(string secret)
    {
        if (string.IsNullOrEmpty(secret))
            return string.Empty;

        if (secret.Length > 12)
            return "***" + secret[^4..];

        return "***";
    }

    /// <summary>
    /// Enmascara las credenciales incluidas en el XML de la solicitud o de la respuesta antes de registrarlo.
    /// </summary>
    /// <param name="xml">Documento de solicitud a enmascarar.</param>
    protected static string MaskSecrets(string xml)
    {
        if (string.IsNullOrEmpty(xml))
            return xml;

        xml = TokenRegex().Replace(xml, match => match.Groups[1].Value + Mask(match.Groups[2].Value) + match.Groups[3].Value);

        return KeyRegex().Replace(xml, match => match.Groups[1].Value + Mask(match.Groups[2].Value) + match.Groups[3].Value);
    }

    /// <summary>
    /// Calcula el hash SHA-256 en hexadecimal en mayusculas.
    /// </summary>
    /// <param name="text">Cadena de la que se calcula el hash.</param>
    public static string GetHash(string text)
    {
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty)));
    }

    /// <summary>
    /// Clave de cache del token: varia si cambia cualquier parametro con el que se firma.
    /// </summary>
    /// <param name="account">Cuenta seller.</param>
    protected static string GetTokenKey(FnacDartyAccount account)
    {
        return GetHash($"{GetBaseUrl(account)}_{account.PartnerId?.Trim()}_{account.ShopId?.Trim()}_{account.ApiKey?.Trim()}");
    }

    /// <summary>
    /// Indica si la depuracion esta activada. El ajuste se lee una sola vez por instancia.
    /// </summary>
    protected async Task<bool> IsDebugEnabledAsync()
    {
        return _debugEnabled ??= (await _settingService.LoadSettingAsync<FnacDartyMarketplaceSettings>()).showDebugInfo;
    }

    /// <summary>
    /// Registra un mensaje si la depuracion esta activada.
    /// </summary>
    /// <param name="message">Mensaje que se desea escribir en el registro.</param>
    protected async Task LogMessageAsync(string message)
    {
        if (await IsDebugEnabledAsync())
            await _zendatraLogger.LogMessageAsync(message);
    }

    /// <summary>
    /// Espera antes del siguiente intento: la indicada por Retry-After o, si no la hay, una espera exponencial.
    /// </summary>
    /// <param name="response">Respuesta HTTP, si existe.</param>
    /// <param name="attempt">Numero de intento en curso (empieza en 1).</param>
    protected static TimeSpan GetRetryDelay(HttpResponseMessage response, int attempt)
    {
        var retryAfter = response?.Headers.RetryAfter;

        if (retryAfter?.Delta is not null)
            return retryAfter.Delta.Value;

        if (retryAfter?.Date is not null)
            return retryAfter.Date.Value - DateTimeOffset.UtcNow;

        return TimeSpan.FromSeconds(Math.Pow(2, attempt - 1));
    }

    /// <summary>
    /// Serializa el documento en UTF-8 sin BOM.
    /// </summary>
    /// <param name="document">Documento XML a serializar.</param>
    protected static byte[] Serialize(XDocument document)
    {
        using var memoryStream = new MemoryStream();
        var writerSettings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = false };

        using (var writer = XmlWriter.Create(memoryStream, writerSettings))
            document.Save(writer);

        return memoryStream.ToArray();
    }

    /// <summary>
    /// Decodifica el cuerpo de la respuesta.
    /// </summary>
    /// <param name="response">Respuesta HTTP (cabeceras y contenido).</param>
    /// <param name="bytes">Bytes brutos del cuerpo.</param>
    protected static string DecodeBody(HttpResponseMessage response, byte[] bytes)
    {
        if (bytes is null || bytes.Length == 0)
            return string.Empty;

        //cuerpo comprimido con gzip que no se ha descomprimido antes
        var gzipEncoded = response.Content.Headers.ContentEncoding.Any(encoding => encoding.Contains("gzip", StringComparison.InvariantCultureIgnoreCase));

        if (gzipEncoded || bytes.Length > 2 && bytes[0] == 0x1f && bytes[1] == 0x8b)
        {
            try
            {
                using var gzipStream = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress);
                using var decompressed = new MemoryStream();

                gzipStream.CopyTo(decompressed);
                bytes = decompressed.ToArray();
            }
            catch (InvalidDataException)
            {
                //contenido marcado como gzip pero no comprimido: se usa tal cual
            }
        }

        var body = Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');

        //el texto ya esta decodificado en UTF-8: una declaracion UTF-16 se sustituye por UTF-8
        return Utf16DeclarationRegex().Replace(body, "$1UTF-8$2");
    }

    /// <summary>
    /// Detecta un error de autenticacion, tras el cual se reintenta la peticion con un token nuevo.
    /// </summary>
    /// <param name="response">Respuesta a comprobar.</param>
    protected static bool IsAuthenticationError(FnacDartyResponse response)
    {
        if (string.Equals(response.ErrorCode, FnacDartyDefaults.ErrorAuthentication, StringComparison.InvariantCultureIgnoreCase))
            return true;

        return response.Errors.Any(error => !error.IsWarning
            && !string.IsNullOrEmpty(error.Text)
            && (error.Text.Contains("Authentif", StringComparison.InvariantCultureIgnoreCase) || error.Text.Contains("invalide", StringComparison.InvariantCultureIgnoreCase)));
    }

    #endregion

    #region Methods

    /// <summary>
    /// Envia un documento por POST: gestiona la URL, la codificacion, el timeout, el registro y los reintentos.
    /// Se reintentan las respuestas 429 y 503 y, en los servicios de consulta, tambien los errores 5xx,
    /// los timeouts y los fallos de red.
    /// </summary>
    /// <param name="account">Cuenta con la que se firma la peticion.</param>
    /// <param name="service">Servicio de la API (p. ej. <c>OffersUpdate</c>).</param>
    /// <param name="document">Documento XML de la solicitud.</param>
    /// <param name="acceptedStatuses">Estados de respuesta que se consideran correctos.</param>
    /// <param name="timeout">Tiempo maximo de la solicitud; por defecto el de FnacDartyDefaults.</param>
    /// <param name="cancellationToken">Token de cancelacion de la peticion.</param>
    protected virtual async Task<FnacDartyResponse> PostAsync(FnacDartyAccount account,
        string service,
        XDocument document,
        string[] acceptedStatuses,
        TimeSpan? timeout,
        CancellationToken cancellationToken)
    {
        var url = GetBaseUrl(account) + service;
        var bytes = Serialize(document);
        var requestBody = MaskSecrets(Encoding.UTF8.GetString(bytes));
        var isQuery = FnacDartyDefaults.QueryServices.Contains(service);

        var attempt = 1;

        while (true)
        {
            var result = new FnacDartyResponse { Service = service, Method = HttpMethod.Post.Method, Url = url, RequestBody = requestBody };

            using var request = new HttpRequestMessage(HttpMethod.Post, url);

            request.Content = new ByteArrayContent(bytes);
            request.Content.Headers.ContentType = new MediaTypeHeaderValue(FnacDartyDefaults.ContentType);

            using var requestTimeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            var timeoutValue = timeout ?? TimeSpan.FromSeconds(FnacDartyDefaults.RequestTimeoutSeconds);
            HttpResponseMessage response = null;
            var canRetry = false;

            requestTimeout.CancelAfter(timeoutValue);

            var stopwatch = Stopwatch.StartNew();

            try
            {
                response = await _httpClient.SendAsync(request, requestTimeout.Token);

                var bodyBytes = await response.Content.ReadAsByteArrayAsync(requestTimeout.Token);

                stopwatch.Stop();

                result.StatusCode = (int)response.StatusCode;
                result.Body = DecodeBody(response, bodyBytes);
                result.Read(acceptedStatuses);

                //429 y 503 permiten reintentar cualquier servicio; los errores 5xx solo las consultas
                canRetry = response.StatusCode is HttpStatusCode.TooManyRequests or HttpStatusCode.ServiceUnavailable
                    || isQuery && result.StatusCode >= 500;
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                //tiempo agotado: la solicitud se corta y, si es una consulta, se reintenta
                stopwatch.Stop();

                result.Error = $"Delay exceeded {timeoutValue.TotalSeconds:0} s.";
                canRetry = isQuery;
            }
            catch (HttpRequestException exception)
            {
                stopwatch.Stop();

                result.Error = "mui temper HTTP: " + exception.Message;
                canRetry = isQuery;
            }

            result.DurationMs = (int)stopwatch.ElapsedMilliseconds;

            if (await IsDebugEnabledAsync())
                await _zendatraLogger.LogMessageAsync($"API call attempt {attempt} to {url} -> HTTP {result.StatusCode} {result.Status} ({result.DurationMs} ms){Environment.NewLine}Request: {FnacDartyLogService.Truncate(requestBody)}{Environment.NewLine}Response: {FnacDartyLogService.Truncate(MaskSecrets(result.Body))}" + (string.IsNullOrEmpty(result.Error) ? string.Empty : Environment.NewLine + "Error: " + result.Error) + (result.IsSuccess && result.Errors.Any() ? Environment.NewLine + "Warnings: " + FnacXml.FormatErrors(result.Errors) : string.Empty));

            var retryDelay = canRetry ? GetRetryDelay(response, attempt) : TimeSpan.Zero;

            response?.Dispose();

            if (!canRetry || attempt >= FnacDartyDefaults.MaxAttemptsPerRequest || retryDelay > FnacDartyDefaults.MaxRetryDelay)
                return result;

            if (retryDelay > TimeSpan.Zero)
                await Task.Delay(retryDelay, cancellationToken);

            attempt++;
        }
    }

    /// <summary>
    /// Devuelve la URL base de la API de la cuenta: URL personalizada, sandbox o produccion.
    /// </summary>
    /// <param name="account">Cuenta seller.</param>
    public static string GetBaseUrl(FnacDartyAccount account)
    {
        if (!string.IsNullOrWhiteSpace(account.CustomApiUrl))
        {
            var url = account.CustomApiUrl.Trim();

            return url.EndsWith('/') ? url : url + '/';
        }

        return FnacDartyDefaults.GetApiUrl(account.Marketplace, account.UseSandbox);
    }

    /// <summary>
    /// Construye el cuerpo XML de la API: elemento raiz con namespace y atributos <c>partner_id</c>, <c>shop_id</c> y <c>token</c>.
    /// </summary>
    /// <param name="account">Cuenta seller (aporta partner y tienda).</param>
    /// <param name="service">Servicio de la API (p. ej. OffersUpdate).</param>
    /// <param name="token">Token vigente de autenticacion.</param>
    /// <param name="content">Elementos hijos del servicio (ya construidos).</param>
    public static XDocument BuildRequest(FnacDartyAccount account,
        string service,
        string token,
        IEnumerable<object> content)
    {
        var root = new XElement(FnacXml.Ns + service,
            new XAttribute("partner_id", account.PartnerId?.Trim() ?? string.Empty),
            new XAttribute("shop_id", account.ShopId?.Trim() ?? string.Empty),
            new XAttribute("token", token ?? string.Empty));

        foreach (var child in content ?? Array.Empty<object>())
            root.Add(child);

        return new XDocument(new XDeclaration("1.0", "utf-8", null), root);
    }

    /// <summary>
    /// Se autentica en la API con partner, tienda y API Key y devuelve el token emitido.
    /// </summary>
    /// <param name="account">Cuenta seller.</param>
    /// <param name="cancellationToken">Token de cancelacion de la peticion.</param>
    public virtual async Task<(FnacDartyResponse Response, AuthResult Result)> AuthenticateAsync(FnacDartyAccount account, CancellationToken cancellationToken = default)
    {
        if (!FnacDartyAccountService.HasCredentials(account))
            return (new FnacDartyResponse { Service = FnacDartyDefaults.ServiceAuth, Error = "Faltan Partner ID, tienda o API Key en la configuracion del plugin para firmar las peticiones." }, null);

        var document = new XDocument(new XDeclaration("1.0", "utf-8", null),
            FnacXml.Element(FnacDartyDefaults.ServiceAuth,
                FnacXml.Element("Partner_Id", account.PartnerId.Trim()),
                FnacXml.Element("Shop_Id", account.ShopId.Trim()),
                FnacXml.Element("Key", account.ApiKey.Trim())));

        var response = await PostAsync(account, FnacDartyDefaults.ServiceAuth, document, new[] { FnacDartyDefaults.StatusOk },
            TimeSpan.FromSeconds(30), cancellationToken);

        var result = response.Root is null ? null : AuthResult.FromXml(response.Root);

        if (response.IsSuccess && string.IsNullOrEmpty(result?.Token))
        {
            response.IsSuccess = false;
            response.Error = "The API did not return the token in the answer of Authentication.";
        }

        if (!response.IsSuccess && IsAuthenticationError(response))
            response.Error += " Compruebe las credenciales en la configuracion del plugin.";

        return (response, result);
    }

    /// <summary>
    /// Devuelve el token vigente: primero de la cache; si falta o ha caducado, lo renueva con el servicio de autenticacion.
    /// Solo una peticion a la vez renueva el token; las demas reutilizan el resultante.
    /// </summary>
    /// <param name="account">Cuenta seller.</param>
    /// <param name="refresh">Fuerza la renovacion aunque la cache tenga un token vigente.</param>
    /// <param name="cancellationToken">Token de cancelacion de la peticion.</param>
    public virtual async Task<(string Token, string Error)> GetTokenAsync(FnacDartyAccount account, bool refresh = false, CancellationToken cancellationToken = default)
    {
        if (!FnacDartyAccountService.HasCredentials(account))
            return (null, "Missing Partner ID or API Key configuration.");

        var key = GetTokenKey(account);

        if (!refresh && _tokens.TryGetValue(key, out var cached) && cached.ValidityUtc > DateTime.UtcNow)
            return (cached.Token, null);

        await _tokenLock.WaitAsync(cancellationToken);

        try
        {
            //otra peticion lo ha renovado mientras se esperaba
            if (_tokens.TryGetValue(key, out cached) && cached.ValidityUtc > DateTime.UtcNow && (!refresh || cached.IssuedUtc > DateTime.UtcNow.AddMinutes(-1)))
                return (cached.Token, null);

            var (response, result) = await AuthenticateAsync(account, cancellationToken);

            if (!response.IsSuccess)
                return (null, $"No se pudo obtener el token de la API: {response.Error}.");

            var now = DateTime.UtcNow;
            var lifetime = result.ValidityUtc.HasValue ? result.ValidityUtc.Value - now - FnacDartyDefaults.TokenRenewalMargin : FnacDartyDefaults.DefaultTokenLifetime;

            if (lifetime < FnacDartyDefaults.MinTokenLifetime)
                lifetime = FnacDartyDefaults.MinTokenLifetime;

            _tokens[key] = (result.Token, now.Add(lifetime), now);

            await LogMessageAsync($"Token obtained for {GetBaseUrl(account)} (shop {account.ShopId}): {Mask(result.Token)}, valid for {lifetime.TotalMinutes:0} min. API version: {result.Version}");

            return (result.Token, null);
        }
        finally
        {
            _tokenLock.Release();
        }
    }

    /// <summary>
    /// Envia un servicio de la API: obtiene el token, construye y firma el documento y hace el intercambio.
    /// Si la respuesta indica un error de autenticacion, reintenta una vez con un token nuevo.
    /// </summary>
    /// <param name="account">Cuenta con la que se firma la peticion.</param>
    /// <param name="service">Servicio de la API (p. ej. <c>OffersUpdate</c>).</param>
    /// <param name="content">Elementos hijos del servicio (ya construidos).</param>
    /// <param name="acceptedStatuses">Estados de respuesta que se consideran correctos.</param>
    /// <param name="timeout">Tiempo maximo de la solicitud; por defecto el de FnacDartyDefaults.</param>
    /// <param name="cancellationToken">Token de cancelacion de la peticion.</param>
    public virtual async Task<FnacDartyResponse> SendAsync(FnacDartyAccount account,
        string service,
        IList<object> content,
        string[] acceptedStatuses = null,
        TimeSpan? timeout = null,
        CancellationToken cancellationToken = default)
    {
        acceptedStatuses ??= new[] { FnacDartyDefaults.StatusOk };

        var renewed = false;

        while (true)
        {
            var (token, error) = await GetTokenAsync(account, refresh: renewed, cancellationToken);

            if (string.IsNullOrEmpty(token))
                return new FnacDartyResponse { Service = service, Method = HttpMethod.Post.Method, Url = GetBaseUrl(account) + service, Error = error };

            var document = BuildRequest(account, service, token, content);
            var response = await PostAsync(account, service, document, acceptedStatuses, timeout, cancellationToken);

            if (!renewed && !response.IsSuccess && IsAuthenticationError(response))
            {
                await LogMessageAsync($"Autenticacion rechazada en {response.Url}: {response.Error} The token {Mask(token)} has caducado: se solicita uno nuevo for máxima validity.");

                renewed = true;
                continue;
            }

            return response;
        }
    }

    /// <summary>
    /// Actualiza stock/precio de ofertas (<c>OffersUpdate</c>) y devuelve el BATCH_ID del lote.
    /// </summary>
    /// <param name="account">Cuenta seller.</param>
    /// <param name="offers">Ofertas a enviar.</param>
    public virtual async Task<(FnacDartyResponse Response, string BatchId)> UpdateOffersAsync(FnacDartyAccount account, IList<OfferUpdate> offers)
    {
        var response = await SendAsync(account, FnacDartyDefaults.ServiceOffersUpdate, offers.Select(offer => (object)offer.ToXml()).ToList(), timeout: TimeSpan.FromSeconds(120));
        var batchId = FnacXml.Text(response.Root, "BATCH_ID");

        if (response.IsSuccess && string.IsNullOrEmpty(batchId))
        {
            response.IsSuccess = false;
            response.Error = "The answer of OffersUpdate did not include BATCH_ID.";
        }

        return (response, batchId);
    }

    /// <summary>
    /// Estado de un lote (<c>OffersBatchStatus</c>).
    /// </summary>
    /// <param name="account">Cuenta seller.</param>
    /// <param name="batchId">Identificador del lote.</param>
    public virtual async Task<(FnacDartyResponse Response, BatchStatusResult Result)> GetBatchStatusAsync(FnacDartyAccount account, string batchId)
    {
        var response = await SendAsync(account, FnacDartyDefaults.ServiceBatchStatus, new List<object> { FnacXml.Element("Batch_Id", batchId) }, FnacDartyDefaults.BatchStatuses);

        return (response, response.IsSuccess ? BatchStatusResult.FromXml(response.Root) : null);
    }

    /// <summary>
    /// Lotes en curso (<c>OffersBatchQuery</c>): procesos propios y de otros.
    /// </summary>
    /// <param name="account">Cuenta seller.</param>
    public virtual async Task<(FnacDartyResponse Response, int OwnProcess, int OtherProcess)> QueryBatchAsync(FnacDartyAccount account)
    {
        var response = await SendAsync(account, FnacDartyDefaults.ServiceBatchQuery, new List<object>(), timeout: TimeSpan.FromSeconds(30));

        return (response, FnacXml.Int(response.Root, "Own_Process") ?? 0, FnacXml.Int(response.Root, "Other_Process") ?? 0);
    }

    /// <summary>
    /// Catalogo del seller (<c>QueryOffers</c>).
    /// </summary>
    /// <param name="account">Cuenta seller.</param>
    /// <param name="page">Pagina a solicitar (empieza en 1).</param>
    /// <param name="resultsCount">Numero de resultados por pagina.</param>
    /// <param name="sellerSku">Filtro por SKU del seller.</param>
    public virtual async Task<(FnacDartyResponse Response, PagedResult<OfferInfo> Page)> QueryOffersAsync(FnacDartyAccount account,
        int page,
        int resultsCount,
        string sellerSku = null)
    {
        var content = new List<object>();

        content.Add(new XAttribute("results_count", FnacXml.FormatInt(Math.Max(1, resultsCount))));
        content.Add(FnacXml.Element("Page", FnacXml.FormatInt(Math.Max(1, page))));

        if (!string.IsNullOrEmpty(sellerSku))
            content.Add(FnacXml.CData("Sku", sellerSku));

        var response = await SendAsync(account, FnacDartyDefaults.ServiceOffersQuery, content);

        return (response, response.IsSuccess ? PagedResult<OfferInfo>.FromXml(response.Root, "Offers/Offer", OfferInfo.FromXml) : null);
    }

    /// <summary>
    /// Pedidos del seller (<c>QueryOrders</c>), filtrados por fecha de actualizacion y/o por referencias.
    /// </summary>
    /// <param name="account">Cuenta seller.</param>
    /// <param name="updatedMinUtc">Fecha minima de actualizacion en UTC; <c>null</c> = sin filtro de fecha.</param>
    /// <param name="page">Pagina a solicitar (empieza en 1).</param>
    /// <param name="resultsCount">Numero de resultados por pagina.</param>
    /// <param name="orderIds">Referencias de pedido a consultar (se truncan al maximo por consulta).</param>
    public virtual async Task<(FnacDartyResponse Response, PagedResult<OrderInfo> Page)> QueryOrdersAsync(FnacDartyAccount account,
        DateTime? updatedMinUtc,
        int page,
        int resultsCount,
        IList<string> orderIds = null)
    {
        var content = new List<object>();

        content.Add(new XAttribute("results_count", FnacXml.FormatInt(Math.Max(1, resultsCount))));
        content.Add(FnacXml.Element("Page", FnacXml.FormatInt(Math.Max(1, page))));

        if (updatedMinUtc.HasValue)
            content.Add(FnacXml.Element("Last_Updated_Date", new XAttribute("operator", "MORE_THAN"), FnacXml.Element("Date", FnacXml.FormatDate(updatedMinUtc.Value))));

        if (orderIds?.Any() == true)
            content.Add(FnacXml.Element("Orders",
                orderIds.Take(FnacDartyDefaults.MaxOrderIdsPerQuery).Select(orderId => (object)FnacXml.Element("OrderRef", orderId)).ToArray()));

        var response = await SendAsync(account, FnacDartyDefaults.ServiceOrdersQuery, content, timeout: TimeSpan.FromSeconds(120));

        return (response, response.IsSuccess ? PagedResult<OrderInfo>.FromXml(response.Root, "Orders/Order", OrderInfo.FromXml) : null);
    }

    /// <summary>
    /// Envia una actualizacion de pedido (<c>OrdersUpdate</c>).
    /// </summary>
    /// <param name="account">Cuenta seller.</param>
    /// <param name="order">Pedido y accion a enviar.</param>
    public virtual async Task<(FnacDartyResponse Response, OrderUpdateResult Result)> UpdateOrdersAsync(FnacDartyAccount account, OrderUpdate order)
    {
        var response = await SendAsync(account, FnacDartyDefaults.ServiceOrdersUpdate, new List<object> { order.ToXml() });

        return (response, response.Root is null ? null : OrderUpdateResult.FromXml(response.Root));
    }

    /// <summary>
    /// Transportistas (<c>QueryCarriers</c>); se descartan los que no tienen codigo.
    /// </summary>
    /// <param name="account">Cuenta seller.</param>
    public virtual async Task<(FnacDartyResponse Response, IList<CarrierInfo> Carriers)> QueryCarriersAsync(FnacDartyAccount account)
    {
        var response = await SendAsync(account, FnacDartyDefaults.ServiceCarriersQuery,
            new List<object> { FnacXml.CData("TransporterName", "%") }, timeout: TimeSpan.FromSeconds(30));

        var carriers = response.IsSuccess
            ? FnacXml.Children(response.Root, "TRANSPORTISTA").Select(CarrierInfo.FromXml).Where(carrier => !string.IsNullOrEmpty(carrier.Code)).ToList()
            : new List<CarrierInfo>();

        return (response, carriers);
    }

    #endregion
}
