/*
 * Stand-in for the product's native "shim" library (libshim.so), which is not available here.
 * It is written from the calls in Shared/src/Openssl/SSLWrapper.cs and
 * Shared/src/FIDO2/FIDO2Wrapper.cs, over OpenSSL and zlib, and does the real work:
 * TLS connections verified against a given CA (with an optional client certificate),
 * reading, writing and packet framing, zlib packing, RSA keys, PKCS#12 and certificate
 * information.
 * Plain stand-ins, not the real thing:
 * - FIDO2: there is no authenticator device here; both calls answer FIDO_ERR_TX (-1).
 * - Single-packet authorization: the knock is the maker's undisclosed format and is not sent.
 * - DTLS: the connection is made over TLS.
 * - shim_fd_read, shim_mum_*, shim_dns_rewrite_*: nothing calls them; they do nothing.
 * Returned strings are malloc'ed: Mono frees them.
 */
#include <errno.h>
#include <fcntl.h>
#include <netdb.h>
#include <poll.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>
#include <arpa/inet.h>
#include <openssl/err.h>
#include <openssl/evp.h>
#include <openssl/pem.h>
#include <openssl/pkcs12.h>
#include <openssl/ssl.h>
#include <openssl/x509v3.h>
#include <zlib.h>

/* SslErrorCode in SSLWrapper.cs */
enum {
    NO_ERROR = 0,
    ERR_CONNECT_GENERIC_ERROR = 1,
    ERR_CONNECT_SSL_ERROR = 3,
    ERR_CONNECT_CLIENT_CERT_ERROR = 4,
    ERR_CONNECT_CA_CERT_ERROR = 5,
    ERR_CONNECT_NAME_ERROR = 6,
    ERR_CONNECT_TIMEOUT_ERROR = 7,
    ERR_CONNECT_CERT_VERIFY_FAILED = 10
};

#define FIDO_ERR_TX (-1)
#define CTRL_TYPE 0xFA
#define COMPRESSION_ZLIB 2

typedef void (*log_callback)(const char *);
static log_callback g_log;
static int g_log_level = -1;

static void shim_log(int level, const char *format, ...)
{
    char line[1024];
    va_list args;
    if (g_log == NULL || level > g_log_level)
        return;
    va_start(args, format);
    vsnprintf(line, sizeof line, format, args);
    va_end(args);
    g_log(line);
}

void set_log_callback(log_callback callback, int level)
{
    g_log = callback;
    g_log_level = level;
}

void shim_log_device(const char *msg)
{
    if (g_log != NULL && msg != NULL)
        g_log(msg);
}

struct connection {
    int fd;
    SSL_CTX *ctx;
    SSL *ssl;
    pthread_mutex_t lock;
    unsigned char *pending; /* bytes read but not yet returned as a packet */
    int pending_len;
    int pending_size;
};

static long long now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (long long)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

/* Waits until the socket is ready for the given events; 0 on time-out. */
static int wait_fd(int fd, short events, long long deadline)
{
    for (;;) {
        struct pollfd p = { fd, events, 0 };
        long long left = deadline - now_ms();
        int ready = poll(&p, 1, (int)(left < 0 ? 0 : left));
        /* Mono's signals (garbage collection) interrupt the wait: wait again. */
        if (ready >= 0 || errno != EINTR)
            return ready;
    }
}

static char *dup_string(const char *text)
{
    return text == NULL ? NULL : strdup(text);
}

static char *bio_to_string(BIO *bio)
{
    char *data;
    long len = BIO_get_mem_data(bio, &data);
    char *text = malloc(len + 1);
    memcpy(text, data, len);
    text[len] = '\0';
    return text;
}

static int tcp_connect(const char *address, int port, long long deadline, int *error)
{
    struct addrinfo hints, *result, *ai;
    char service[16];
    int fd = -1;
    memset(&hints, 0, sizeof hints);
    hints.ai_socktype = SOCK_STREAM;
    snprintf(service, sizeof service, "%d", port);
    if (getaddrinfo(address, service, &hints, &result) != 0) {
        shim_log(1, "shim: cannot resolve '%s'", address);
        *error = ERR_CONNECT_GENERIC_ERROR;
        return -1;
    }
    *error = ERR_CONNECT_GENERIC_ERROR;
    for (ai = result; ai != NULL; ai = ai->ai_next) {
        int soerr = 0;
        socklen_t len = sizeof soerr;
        fd = socket(ai->ai_family, ai->ai_socktype, ai->ai_protocol);
        if (fd < 0)
            continue;
        fcntl(fd, F_SETFL, fcntl(fd, F_GETFL) | O_NONBLOCK);
        if (connect(fd, ai->ai_addr, ai->ai_addrlen) == 0)
            break;
        if (errno == EINPROGRESS) {
            int ready = wait_fd(fd, POLLOUT, deadline);
            if (ready > 0 && getsockopt(fd, SOL_SOCKET, SO_ERROR, &soerr, &len) == 0 && soerr == 0)
                break;
            if (ready == 0)
                *error = ERR_CONNECT_TIMEOUT_ERROR;
        }
        close(fd);
        fd = -1;
    }
    freeaddrinfo(result);
    if (fd >= 0)
        *error = NO_ERROR;
    return fd;
}

/* Adds every certificate of a PEM text to the context's trust store. */
static int load_ca(SSL_CTX *ctx, const char *ca_pem)
{
    BIO *bio = BIO_new_mem_buf(ca_pem, -1);
    X509_STORE *store = SSL_CTX_get_cert_store(ctx);
    X509 *cert;
    int count = 0;
    while ((cert = PEM_read_bio_X509(bio, NULL, NULL, NULL)) != NULL) {
        X509_STORE_add_cert(store, cert);
        X509_free(cert);
        count++;
    }
    ERR_clear_error();
    BIO_free(bio);
    return count;
}

/* The client certificate: base64 of a PKCS#12 without a password (as shim_pkcs12_create makes it). */
static int load_client_p12(SSL_CTX *ctx, const char *p12_base64)
{
    int ok = 0;
    BIO *b64 = BIO_new(BIO_f_base64());
    BIO *mem = BIO_new_mem_buf(p12_base64, -1);
    PKCS12 *p12;
    EVP_PKEY *key = NULL;
    X509 *cert = NULL;
    BIO_set_flags(b64, BIO_FLAGS_BASE64_NO_NL);
    mem = BIO_push(b64, mem);
    p12 = d2i_PKCS12_bio(mem, NULL);
    if (p12 != NULL && PKCS12_parse(p12, "", &key, &cert, NULL) == 1)
        ok = SSL_CTX_use_certificate(ctx, cert) == 1 && SSL_CTX_use_PrivateKey(ctx, key) == 1;
    EVP_PKEY_free(key);
    X509_free(cert);
    PKCS12_free(p12);
    BIO_free_all(mem);
    return ok;
}

static void free_connection(struct connection *c)
{
    if (c->ssl != NULL)
        SSL_free(c->ssl);
    if (c->ctx != NULL)
        SSL_CTX_free(c->ctx);
    if (c->fd >= 0)
        close(c->fd);
    pthread_mutex_destroy(&c->lock);
    free(c->pending);
    free(c);
}

/*
 * hostname: the name for SNI and for checking the server certificate ("" when the address is
 * all there is); ip: the address to connect to. Without a CA the server is not verified (the
 * client fetches the controller's CA this way and checks its fingerprint itself).
 */
void *shim_connect(const char *hostname, const char *ip, int port, int timeout, int tunnel, int dtls,
                   const char *client_p12, const char *ca_pem, const char *spa_mode, const char *spa_name,
                   const char *spa_key, const char *client_version, int *error_code)
{
    long long deadline = now_ms() + (long long)(timeout > 0 ? timeout : 10) * 1000;
    const char *address = (ip != NULL && ip[0] != '\0') ? ip : hostname;
    int has_name = hostname != NULL && hostname[0] != '\0';
    struct connection *c;
    int error;

    (void)client_version;
    if (spa_mode != NULL && strcmp(spa_mode, "none") != 0)
        shim_log(1, "shim: single-packet authorization (%s, key '%s') is not sent by this stand-in", spa_mode,
                 spa_name != NULL ? spa_name : "");
    (void)spa_key;
    if (dtls)
        shim_log(1, "shim: DTLS asked for; this stand-in connects over TLS");

    c = calloc(1, sizeof *c);
    pthread_mutex_init(&c->lock, NULL);
    c->fd = tcp_connect(address, port, deadline, &error);
    if (c->fd < 0) {
        free_connection(c);
        *error_code = error;
        return NULL;
    }

    c->ctx = SSL_CTX_new(TLS_client_method());
    SSL_CTX_set_mode(c->ctx, SSL_MODE_ACCEPT_MOVING_WRITE_BUFFER);
    if (ca_pem != NULL && ca_pem[0] != '\0') {
        if (load_ca(c->ctx, ca_pem) == 0) {
            free_connection(c);
            *error_code = ERR_CONNECT_CA_CERT_ERROR;
            return NULL;
        }
        SSL_CTX_set_verify(c->ctx, SSL_VERIFY_PEER, NULL);
    }
    if (client_p12 != NULL && client_p12[0] != '\0' && !load_client_p12(c->ctx, client_p12)) {
        free_connection(c);
        *error_code = ERR_CONNECT_CLIENT_CERT_ERROR;
        return NULL;
    }

    c->ssl = SSL_new(c->ctx);
    SSL_set_fd(c->ssl, c->fd);
    if (has_name) {
        SSL_set_tlsext_host_name(c->ssl, hostname);
        SSL_set1_host(c->ssl, hostname);
    } else {
        X509_VERIFY_PARAM_set1_ip_asc(SSL_get0_param(c->ssl), address);
    }

    for (;;) {
        int rc = SSL_connect(c->ssl);
        int ssl_error, ready;
        long verify;
        if (rc == 1)
            break;
        ssl_error = SSL_get_error(c->ssl, rc);
        if (ssl_error == SSL_ERROR_WANT_READ || ssl_error == SSL_ERROR_WANT_WRITE) {
            ready = wait_fd(c->fd, ssl_error == SSL_ERROR_WANT_READ ? POLLIN : POLLOUT, deadline);
            if (ready > 0)
                continue;
            error = ERR_CONNECT_TIMEOUT_ERROR;
        } else {
            verify = SSL_get_verify_result(c->ssl);
            if (verify == X509_V_ERR_HOSTNAME_MISMATCH || verify == X509_V_ERR_IP_ADDRESS_MISMATCH)
                error = ERR_CONNECT_NAME_ERROR;
            else if (verify != X509_V_OK)
                error = ERR_CONNECT_CERT_VERIFY_FAILED;
            else
                error = ERR_CONNECT_SSL_ERROR;
            shim_log(1, "shim: TLS handshake with %s:%d failed (%s)", address, port,
                     verify != X509_V_OK ? X509_verify_cert_error_string(verify) : ERR_reason_error_string(ERR_peek_last_error()));
        }
        ERR_clear_error();
        free_connection(c);
        *error_code = error;
        return NULL;
    }
    shim_log(2, "shim: connected to %s:%d%s", address, port, tunnel ? " (tunnel)" : "");
    *error_code = NO_ERROR;
    return c;
}

void shim_disconnect(void *handle)
{
    struct connection *c = handle;
    if (c == NULL)
        return;
    pthread_mutex_lock(&c->lock);
    SSL_shutdown(c->ssl);
    pthread_mutex_unlock(&c->lock);
    free_connection(c);
}

/* Reads what is there, waiting up to the deadline: >0 bytes, 0 closed or failed, -2 time-out. */
static int read_some(struct connection *c, unsigned char *buf, int len, long long deadline)
{
    for (;;) {
        int n, ssl_error;
        pthread_mutex_lock(&c->lock);
        n = SSL_read(c->ssl, buf, len);
        ssl_error = n > 0 ? SSL_ERROR_NONE : SSL_get_error(c->ssl, n);
        pthread_mutex_unlock(&c->lock);
        if (n > 0)
            return n;
        if (ssl_error == SSL_ERROR_WANT_READ || ssl_error == SSL_ERROR_WANT_WRITE) {
            int ready = wait_fd(c->fd, ssl_error == SSL_ERROR_WANT_READ ? POLLIN : POLLOUT, deadline);
            if (ready > 0)
                continue;
            return ready == 0 ? -2 : 0;
        }
        shim_log(2, "shim: read ended (%d: %s)", ssl_error, ERR_reason_error_string(ERR_peek_last_error()));
        ERR_clear_error();
        return 0;
    }
}

int shim_read(void *handle, unsigned char *buf, int len, int timeout)
{
    struct connection *c = handle;
    int n;
    if (c == NULL)
        return -1;
    n = read_some(c, buf, len, now_ms() + (long long)(timeout > 0 ? timeout : 10) * 1000);
    return n > 0 ? n : -1;
}

int shim_write(void *handle, const unsigned char *buf, int len, int timeout)
{
    struct connection *c = handle;
    long long deadline = now_ms() + (long long)(timeout > 0 ? timeout : 30) * 1000;
    if (c == NULL)
        return -1;
    for (;;) {
        int n, ssl_error;
        pthread_mutex_lock(&c->lock);
        n = SSL_write(c->ssl, buf, len);
        ssl_error = n > 0 ? SSL_ERROR_NONE : SSL_get_error(c->ssl, n);
        pthread_mutex_unlock(&c->lock);
        if (n > 0)
            return n;
        if ((ssl_error == SSL_ERROR_WANT_WRITE || ssl_error == SSL_ERROR_WANT_READ) &&
            wait_fd(c->fd, ssl_error == SSL_ERROR_WANT_READ ? POLLIN : POLLOUT, deadline) > 0)
            continue;
        ERR_clear_error();
        return -1;
    }
}

/* Length of the packet at the start of the buffer, or 0 while its header is incomplete. */
static int packet_length(const unsigned char *p, int available)
{
    if (available < 4)
        return 0;
    if (p[0] == CTRL_TYPE)
        return 4 + ((p[2] << 8) | p[3]);
    if ((p[0] >> 4) == 4)
        return (p[2] << 8) | p[3];
    if ((p[0] >> 4) == 6)
        return available < 6 ? 0 : 40 + ((p[4] << 8) | p[5]);
    return -1;
}

/* One whole packet: an IP packet or a control message (0xFA, subtype, length). -2 on time-out. */
int shim_read_packet(void *handle, unsigned char *buf, int len, int timeout)
{
    struct connection *c = handle;
    long long deadline = now_ms() + (long long)(timeout > 0 ? timeout : 1) * 1000;
    if (c == NULL)
        return -1;
    for (;;) {
        int need = packet_length(c->pending, c->pending_len), n;
        if (need < 0 || need > len) {
            shim_log(1, "shim: not a packet (type 0x%02X, length %d)", c->pending[0], need);
            return -1;
        }
        if (need > 0 && c->pending_len >= need) {
            memcpy(buf, c->pending, need);
            memmove(c->pending, c->pending + need, c->pending_len - need);
            c->pending_len -= need;
            return need;
        }
        if (c->pending_size - c->pending_len < 16384) {
            c->pending_size = c->pending_size * 2 + 16384;
            c->pending = realloc(c->pending, c->pending_size);
        }
        n = read_some(c, c->pending + c->pending_len, c->pending_size - c->pending_len, deadline);
        if (n == -2)
            return -2;
        if (n <= 0)
            return -1;
        c->pending_len += n;
    }
}

int shim_get_protocol_version(void *handle)
{
    struct connection *c = handle;
    return c == NULL ? 0 : SSL_version(c->ssl);
}

int shim_pack(unsigned char alg, const unsigned char *in, int inlen, unsigned char *out, int outpos, int outlen)
{
    uLongf size = (uLongf)outlen;
    if (alg != COMPRESSION_ZLIB || compress2(out + outpos, &size, in, (uLong)inlen, Z_BEST_COMPRESSION) != Z_OK)
        return -1;
    return (int)size;
}

int shim_unpack(unsigned char alg, const unsigned char *in, int inpos, int inlen, unsigned char *out, int outlen)
{
    uLongf size = (uLongf)outlen;
    if (alg != COMPRESSION_ZLIB || uncompress(out, &size, in + inpos, (uLong)inlen) != Z_OK)
        return -1;
    return (int)size;
}

/* "<private key PEM>,<public key PEM>" */
char *shim_rsa_keygen(int bits)
{
    EVP_PKEY *key = EVP_RSA_gen((unsigned int)bits);
    BIO *bio;
    char *text;
    if (key == NULL)
        return NULL;
    bio = BIO_new(BIO_s_mem());
    PEM_write_bio_PrivateKey(bio, key, NULL, NULL, 0, NULL, NULL);
    BIO_write(bio, ",", 1);
    PEM_write_bio_PUBKEY(bio, key);
    text = bio_to_string(bio);
    BIO_free(bio);
    EVP_PKEY_free(key);
    return text;
}

/* Base64 of a PKCS#12 with an empty password, in algorithms every reader knows (3DES, SHA-1). */
char *shim_pkcs12_create(const char *cert_pem, const char *key_pem)
{
    BIO *cert_bio = BIO_new_mem_buf(cert_pem, -1), *key_bio = BIO_new_mem_buf(key_pem, -1), *out, *b64;
    X509 *cert = PEM_read_bio_X509(cert_bio, NULL, NULL, NULL);
    EVP_PKEY *key = PEM_read_bio_PrivateKey(key_bio, NULL, NULL, NULL);
    PKCS12 *p12 = NULL;
    char *text = NULL;
    if (cert != NULL && key != NULL)
        p12 = PKCS12_create("", "client", key, cert, NULL, NID_pbe_WithSHA1And3_Key_TripleDES_CBC,
                            NID_pbe_WithSHA1And3_Key_TripleDES_CBC, 2048, 1, 0);
    if (p12 != NULL) {
        PKCS12_set_mac(p12, "", -1, NULL, 0, 2048, EVP_sha1());
        b64 = BIO_new(BIO_f_base64());
        BIO_set_flags(b64, BIO_FLAGS_BASE64_NO_NL);
        out = BIO_push(b64, BIO_new(BIO_s_mem()));
        i2d_PKCS12_bio(out, p12);
        (void)BIO_flush(out);
        text = bio_to_string(BIO_next(out));
        BIO_free_all(out);
    }
    ERR_clear_error();
    PKCS12_free(p12);
    X509_free(cert);
    EVP_PKEY_free(key);
    BIO_free(cert_bio);
    BIO_free(key_bio);
    return text;
}

static char *hex(const unsigned char *data, unsigned int len)
{
    char *text = malloc(len * 2 + 1);
    unsigned int i;
    for (i = 0; i < len; i++)
        sprintf(text + i * 2, "%02X", data[i]);
    text[len * 2] = '\0';
    return text;
}

/* 0 subject, 1 signature, 2 SHA-1, 3 SHA-256, 4 SHA-512 fingerprint (upper-case hex). */
char *shim_get_certificate_info(const char *cert_pem, int type)
{
    BIO *bio = BIO_new_mem_buf(cert_pem, -1);
    X509 *cert = PEM_read_bio_X509(bio, NULL, NULL, NULL);
    char *text = NULL;
    BIO_free(bio);
    if (cert == NULL) {
        ERR_clear_error();
        return NULL;
    }
    if (type == 0) {
        bio = BIO_new(BIO_s_mem());
        X509_NAME_print_ex(bio, X509_get_subject_name(cert), 0, XN_FLAG_RFC2253);
        text = bio_to_string(bio);
        BIO_free(bio);
    } else if (type == 1) {
        const ASN1_BIT_STRING *signature;
        X509_get0_signature(&signature, NULL, cert);
        text = hex(ASN1_STRING_get0_data(signature), (unsigned int)ASN1_STRING_length(signature));
    } else if (type >= 2 && type <= 4) {
        const EVP_MD *md = type == 2 ? EVP_sha1() : type == 3 ? EVP_sha256() : EVP_sha512();
        unsigned char digest[EVP_MAX_MD_SIZE];
        unsigned int len;
        X509_digest(cert, md, digest, &len);
        text = hex(digest, len);
    }
    X509_free(cert);
    return text;
}

char *shim_get_ssl_version(void)
{
    return dup_string(OpenSSL_version(OPENSSL_VERSION));
}

char *shim_fido2_register(const char *request, int *error_code)
{
    (void)request;
    shim_log(1, "shim: no FIDO2 authenticator here");
    *error_code = FIDO_ERR_TX;
    return NULL;
}

char *shim_fido2_authenticate(const char *request, int *error_code)
{
    return shim_fido2_register(request, error_code);
}

int shim_fd_read(int fd, unsigned char *buf, int len, int timeout)
{
    (void)fd; (void)buf; (void)len; (void)timeout;
    return -1;
}

int shim_mum_enable(void) { return -1; }
int shim_mum_add_mapping(const char *ip) { (void)ip; return -1; }
int shim_mum_remove_mapping(void) { return -1; }
void *shim_dns_rewrite_create(const char *servers, const char *domains) { (void)servers; (void)domains; return NULL; }
void shim_dns_rewrite_request(void *ctx, unsigned char *pkt, int len) { (void)ctx; (void)pkt; (void)len; }
void shim_dns_rewrite_reply(void *ctx, unsigned char *pkt, int len) { (void)ctx; (void)pkt; (void)len; }
void shim_dns_rewrite_destroy(void *ctx) { (void)ctx; }
