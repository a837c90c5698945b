/*
 * Stand-in for the proxy client's native engine "sdp_proxy" (libsdp_proxy.so), which is not
 * available and would outgrow all its callers (an HTTP/CONNECT and PAC proxy routing over a
 * userspace TCP/IP stack through the gateways' tunnels). This stand-in carries no traffic and
 * opens no listening port. It keeps the configuration it is given (listen ports, gateways,
 * routes, excluded routes, DNS servers and search domains, default proxy, PAC script), reports
 * each change through the log callback and writes the whole configuration to the file named by
 * SDP_PROXY_STATE (default /tmp/sdp_proxy.state). As the engine does, it owns reading from each
 * gateway's tunnel: control messages (0xFA) go to the gateway's control callback, and the end of
 * the tunnel to its close callback. sdp_proxy_run blocks until sdp_proxy_stop.
 */
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

int shim_read_packet(void *handle, unsigned char *buf, int len, int timeout);

typedef void (*log_callback)(const char *message, int level);
typedef void (*error_callback)(const char *message, void *param);
typedef void (*pac_callback)(const char *pac_url);
typedef void (*ctrl_callback)(int64_t id, void *buf, int len, void *param);
typedef void (*close_callback)(int64_t id, void *param);

#define MAX_ITEMS 256
#define INFO_LEVEL 3

struct gateway {
    int64_t id;
    char name[128], ipv4[64], ipv6[64];
    void *tunnel;
    ctrl_callback ctrl;
    void *ctrl_param;
    close_callback close;
    void *close_param;
    int active;
    pthread_t reader;
};

struct proxy {
    pthread_mutex_t lock;
    pthread_cond_t stopped;
    int running, stop;
    log_callback log;
    int log_level;
    char listen_host[128], pac_host[128], default_proxy[256];
    uint16_t port, pac_port;
    int8_t ports, pac_ports;
    struct gateway gateways[MAX_ITEMS];
    int gateway_count;
    int64_t next_id;
    char routes[MAX_ITEMS][160];
    int route_count;
    char dns[MAX_ITEMS][64];
    int dns_count;
    char search[MAX_ITEMS][128];
    int search_count;
    size_t pac_length;
};

static void report(struct proxy *p, const char *format, ...) __attribute__((format(printf, 2, 3)));

static void report(struct proxy *p, const char *format, ...)
{
    char line[512];
    va_list args;
    if (p->log == NULL || p->log_level < INFO_LEVEL - 1)
        return;
    va_start(args, format);
    vsnprintf(line, sizeof line, format, args);
    va_end(args);
    p->log(line, INFO_LEVEL);
}

/* The whole configuration, as a reader would want to check it. Called with the lock held. */
static void write_state(struct proxy *p)
{
    const char *path = getenv("SDP_PROXY_STATE");
    FILE *file = fopen(path && *path ? path : "/tmp/sdp_proxy.state", "w");
    int i;
    if (file == NULL)
        return;
    fprintf(file, "listen %s:%u x%d\npac %s:%u x%d\n", p->listen_host, p->port, p->ports, p->pac_host, p->pac_port, p->pac_ports);
    if (p->default_proxy[0])
        fprintf(file, "default-proxy %s\n", p->default_proxy);
    fprintf(file, "pac-script %zu bytes\n", p->pac_length);
    for (i = 0; i < p->gateway_count; i++)
        if (p->gateways[i].active)
            fprintf(file, "gateway %lld %s ipv4=%s ipv6=%s\n", (long long)p->gateways[i].id, p->gateways[i].name, p->gateways[i].ipv4, p->gateways[i].ipv6);
    for (i = 0; i < p->route_count; i++)
        fprintf(file, "%s\n", p->routes[i]);
    for (i = 0; i < p->dns_count; i++)
        fprintf(file, "dns %s\n", p->dns[i]);
    for (i = 0; i < p->search_count; i++)
        fprintf(file, "search %s\n", p->search[i]);
    fclose(file);
}

static void changed(struct proxy *p)
{
    write_state(p);
    pthread_mutex_unlock(&p->lock);
}

void *sdp_proxy_new(void)
{
    struct proxy *p = calloc(1, sizeof *p);
    pthread_mutex_init(&p->lock, NULL);
    pthread_cond_init(&p->stopped, NULL);
    p->next_id = 1;
    return p;
}

int64_t sdp_proxy_set_logcallback(struct proxy *p, log_callback callback, int level)
{
    p->log = callback;
    p->log_level = level;
    return 0;
}

int64_t sdp_proxy_set_errorcallback(struct proxy *p, error_callback callback, void *param)
{
    (void)p; (void)callback; (void)param;
    return 0;
}

/* No PAC server runs here, so there is no PAC address to announce. */
void sdp_proxy_set_paccallback(struct proxy *p, pac_callback callback) { (void)p; (void)callback; }

void sdp_proxy_set_listen_port_range(struct proxy *p, uint16_t port, int8_t count)
{
    pthread_mutex_lock(&p->lock);
    p->port = port;
    p->ports = count;
    changed(p);
}

void sdp_proxy_set_pac_listen_port_range(struct proxy *p, uint16_t port, int8_t count)
{
    pthread_mutex_lock(&p->lock);
    p->pac_port = port;
    p->pac_ports = count;
    changed(p);
}

void sdp_proxy_set_listen_host(struct proxy *p, const char *host)
{
    pthread_mutex_lock(&p->lock);
    snprintf(p->listen_host, sizeof p->listen_host, "%s", host);
    changed(p);
}

void sdp_proxy_set_pac_listen_host(struct proxy *p, const char *host)
{
    pthread_mutex_lock(&p->lock);
    snprintf(p->pac_host, sizeof p->pac_host, "%s", host);
    changed(p);
}

/* Reads the gateway's tunnel: control messages to the control callback, its end to close. */
static void *read_tunnel(void *arg)
{
    struct gateway *g = arg;
    unsigned char buffer[65536 + 8];
    for (;;) {
        int n = shim_read_packet(g->tunnel, buffer, sizeof buffer, 1);
        if (!g->active)
            return NULL;
        if (n == -2)
            continue;
        if (n <= 0)
            break;
        if (buffer[0] == 0xFA && g->ctrl != NULL)
            g->ctrl(g->id, buffer, n, g->ctrl_param);
    }
    if (g->active && g->close != NULL)
        g->close(g->id, g->close_param);
    return NULL;
}

int64_t sdp_proxy_add_gateway(struct proxy *p, const char *name, const char *ipv4, const char *ipv6, void *tunnel,
                              ctrl_callback ctrl, void *ctrl_param, close_callback close, void *close_param)
{
    struct gateway *g;
    int64_t id;
    pthread_mutex_lock(&p->lock);
    if (p->gateway_count == MAX_ITEMS) {
        pthread_mutex_unlock(&p->lock);
        return -1;
    }
    g = &p->gateways[p->gateway_count++];
    memset(g, 0, sizeof *g);
    id = g->id = p->next_id++;
    snprintf(g->name, sizeof g->name, "%s", name);
    snprintf(g->ipv4, sizeof g->ipv4, "%s", ipv4);
    snprintf(g->ipv6, sizeof g->ipv6, "%s", ipv6);
    g->tunnel = tunnel;
    g->ctrl = ctrl;
    g->ctrl_param = ctrl_param;
    g->close = close;
    g->close_param = close_param;
    g->active = 1;
    report(p, "sdp_proxy: gateway %lld '%s' added (%s)", (long long)id, name, ipv4);
    pthread_create(&g->reader, NULL, read_tunnel, g);
    changed(p);
    return id;
}

/* Waits for the gateway's tunnel reader to stop (at most the 1 s read wait), so that the caller
 * may close the tunnel. Called without the lock: the reader's callbacks may configure the proxy. */
static void join_reader(pthread_t reader)
{
    if (!pthread_equal(pthread_self(), reader))
        pthread_join(reader, NULL);
    else
        pthread_detach(reader);
}

void sdp_proxy_del_gateway(struct proxy *p, int64_t id)
{
    pthread_t readers[MAX_ITEMS];
    int i, count = 0;
    pthread_mutex_lock(&p->lock);
    for (i = 0; i < p->gateway_count; i++)
        if (p->gateways[i].id == id && p->gateways[i].active) {
            p->gateways[i].active = 0;
            readers[count++] = p->gateways[i].reader;
        }
    changed(p);
    for (i = 0; i < count; i++)
        join_reader(readers[i]);
}

static void add_route(struct proxy *p, const char *kind, const char *ip, const char *cidr, int64_t id)
{
    pthread_mutex_lock(&p->lock);
    if (p->route_count < MAX_ITEMS)
        snprintf(p->routes[p->route_count++], sizeof p->routes[0], "%s %s/%s via %lld", kind, ip, cidr, (long long)id);
    report(p, "sdp_proxy: %s %s/%s through gateway %lld", kind, ip, cidr, (long long)id);
    changed(p);
}

void sdp_proxy_add_route(struct proxy *p, const char *ip, const char *cidr, int64_t id) { add_route(p, "route", ip, cidr, id); }
void sdp_proxy_add_excluded_route(struct proxy *p, const char *ip, const char *cidr, int64_t id) { add_route(p, "excluded-route", ip, cidr, id); }

void sdp_proxy_del_route(struct proxy *p, const char *ip, const char *cidr, int64_t id)
{
    char route[160];
    int i;
    snprintf(route, sizeof route, "route %s/%s via %lld", ip, cidr, (long long)id);
    pthread_mutex_lock(&p->lock);
    for (i = 0; i < p->route_count; i++)
        if (strcmp(p->routes[i], route) == 0) {
            memmove(p->routes[i], p->routes[i + 1], (size_t)(p->route_count - i - 1) * sizeof p->routes[0]);
            p->route_count--;
            break;
        }
    changed(p);
}

void sdp_proxy_add_dns_server(struct proxy *p, const char *server)
{
    pthread_mutex_lock(&p->lock);
    if (p->dns_count < MAX_ITEMS)
        snprintf(p->dns[p->dns_count++], sizeof p->dns[0], "%s", server);
    changed(p);
}

void sdp_proxy_add_dns_search_domain(struct proxy *p, const char *domain)
{
    pthread_mutex_lock(&p->lock);
    if (p->search_count < MAX_ITEMS)
        snprintf(p->search[p->search_count++], sizeof p->search[0], "%s", domain);
    changed(p);
}

/* The rewriter takes comma-separated lists; they are kept as the servers and domains. */
void sdp_proxy_setup_dns_rewriter(struct proxy *p, const char *servers, const char *domains)
{
    char copy[4096], *item, *rest;
    snprintf(copy, sizeof copy, "%s", servers ? servers : "");
    for (item = strtok_r(copy, ",", &rest); item; item = strtok_r(NULL, ",", &rest))
        sdp_proxy_add_dns_server(p, item);
    snprintf(copy, sizeof copy, "%s", domains ? domains : "");
    for (item = strtok_r(copy, ",", &rest); item; item = strtok_r(NULL, ",", &rest))
        sdp_proxy_add_dns_search_domain(p, item);
}

void sdp_proxy_set_default_proxy(struct proxy *p, const char *proxy)
{
    pthread_mutex_lock(&p->lock);
    snprintf(p->default_proxy, sizeof p->default_proxy, "%s", proxy);
    changed(p);
}

void sdp_proxy_set_current_pac_script(struct proxy *p, const char *script)
{
    pthread_mutex_lock(&p->lock);
    p->pac_length = script ? strlen(script) : 0;
    changed(p);
}

int sdp_proxy_run(struct proxy *p)
{
    pthread_mutex_lock(&p->lock);
    p->running = 1;
    report(p, "sdp_proxy: running (stand-in: no traffic is carried)");
    while (!p->stop)
        pthread_cond_wait(&p->stopped, &p->lock);
    p->running = 0;
    p->stop = 0;
    pthread_mutex_unlock(&p->lock);
    return 0;
}

void sdp_proxy_stop(struct proxy *p)
{
    pthread_mutex_lock(&p->lock);
    p->stop = 1;
    pthread_cond_broadcast(&p->stopped);
    pthread_mutex_unlock(&p->lock);
}

/* Drops every gateway, route and DNS setting. */
void sdp_proxy_reset(struct proxy *p)
{
    pthread_t readers[MAX_ITEMS];
    int i, count = 0;
    pthread_mutex_lock(&p->lock);
    for (i = 0; i < p->gateway_count; i++)
        if (p->gateways[i].active) {
            p->gateways[i].active = 0;
            readers[count++] = p->gateways[i].reader;
        }
    p->gateway_count = 0;
    p->route_count = p->dns_count = p->search_count = 0;
    changed(p);
    for (i = 0; i < count; i++)
        join_reader(readers[i]);
}

void sdp_proxy_free(struct proxy *p)
{
    sdp_proxy_stop(p);
}
