/*
 * Stand-in for libaa3dcds.dll, the native content-delivery SDK that Models/AA3_DCDS_SDK_DEF.cs and
 * Models/AA3DCDSRestore.cs call, built as libaa3dcds.so. It exports only the calls the client
 * makes. The master is any static web server serving:
 *   catalog.txt                 one package a line: ID REPOSITORY VERSION PACKAGE
 *   REPOSITORY/VERSION/PACKAGE.tar   the package's files
 *   news.txt                    the news text
 * Downloads run in threads into BASEDIR/ID.part (throttled, resumable), finished ones become
 * BASEDIR/ID.tar and a line "ID SIZE" of BASEDIR/aa_data.fmap. Install extracts the tar with tar
 * and starts LOCATION/REPOSITORY.VERSION.PACKAGE when the package holds one; uninstall removes the
 * files again. Netlog events are appended to BASEDIR/netlog.log. The SDK object the wrapper passes
 * is not used: the state lives in this library.
 */
#include <curl/curl.h>
#include <dirent.h>
#include <errno.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/time.h>
#include <sys/wait.h>
#include <netinet/in.h>
#include <arpa/inet.h>
#include <unistd.h>

#define RC_OK 0
#define RC_BAD_PACKAGE_ID -3
#define RC_CONNECT_FAILED -9
#define RC_FILE_ACCESS_ERROR -11
#define RC_FILE_WRITE_ERROR -14
#define RC_NOT_FOUND -22
#define RC_OPEN_BASEDIR_FAILURE -23
#define RC_SERVER_START_FAILED -29
#define RC_SDK_NOT_INITIALIZED -34
#define RC_SCRIPT_ERROR -35
#define RC_BAD_STATE -37

#define ST_AVAILABLE 1
#define ST_PARTIAL 2
#define ST_DOWNLOADED 3
#define ST_CANCELLING 6
#define ST_DOWNLOADING 7

enum { CMD_NONE, CMD_PAUSE, CMD_STOP };

typedef struct {
	int id;
	char *repo, *version, *name;  /* name is REPO/VERSION/PACKAGE */
	char *version_path;           /* REPO/VERSION */
	int status, command, script_running;
	unsigned long long total, received, session_start_bytes, recent_bytes;
	int size_known;
	double started, recent_start;
	int bps_total, bps_recent;
	char op[512];
	int percent, error;
} package_t;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int initialized, curl_ready, listen_fd = -1;
static char master[512], basedir[4096];
static int in_threshold = 999999999, out_threshold = 999999999, only_download_peers;
static package_t **packages;
static int package_count;
static char *news;

static double now(void)
{
	struct timeval tv;
	gettimeofday(&tv, NULL);
	return tv.tv_sec + tv.tv_usec / 1e6;
}

static void slashes(char *dst, const char *src, size_t size)
{
	size_t i;
	for (i = 0; src && src[i] && i + 1 < size; i++)
		dst[i] = src[i] == '\\' ? '/' : src[i];
	dst[i] = 0;
}

static void path_of(char *dst, size_t size, int id, const char *ext)
{
	snprintf(dst, size, "%s/%d.%s", basedir, id, ext);
}

static package_t *find(int id)
{
	int i;
	for (i = 0; i < package_count; i++)
		if (packages[i]->id == id)
			return packages[i];
	return NULL;
}

/* Locks the state and finds the package; on an error the lock is given back. */
static int lock_package(int id, package_t **p)
{
	pthread_mutex_lock(&lock);
	*p = find(id);
	if (initialized && *p)
		return RC_OK;
	pthread_mutex_unlock(&lock);
	return initialized ? RC_BAD_PACKAGE_ID : RC_SDK_NOT_INITIALIZED;
}

typedef struct { char *data; size_t len; } buffer_t;

static size_t to_buffer(char *p, size_t size, size_t n, void *user)
{
	buffer_t *b = user;
	b->data = realloc(b->data, b->len + size * n + 1);
	memcpy(b->data + b->len, p, size * n);
	b->len += size * n;
	b->data[b->len] = 0;
	return size * n;
}

/* GET http://master/path into a new string; NULL when the server can't be reached or says no. */
static char *fetch(const char *path)
{
	char url[1200];
	buffer_t b = { calloc(1, 1), 0 };
	long code = 0;
	CURL *c = curl_easy_init();
	CURLcode res;

	snprintf(url, sizeof url, "http://%s/%s", master, path);
	curl_easy_setopt(c, CURLOPT_URL, url);
	curl_easy_setopt(c, CURLOPT_WRITEFUNCTION, to_buffer);
	curl_easy_setopt(c, CURLOPT_WRITEDATA, &b);
	curl_easy_setopt(c, CURLOPT_CONNECTTIMEOUT, 5L);
	curl_easy_setopt(c, CURLOPT_NOPROXY, "*");
	res = curl_easy_perform(c);
	curl_easy_getinfo(c, CURLINFO_RESPONSE_CODE, &code);
	curl_easy_cleanup(c);
	if (res != CURLE_OK || code != 200) {
		free(b.data);
		return NULL;
	}
	return b.data;
}

static int map_has(int id, unsigned long long *size)
{
	char path[4200];
	int mid;
	unsigned long long msize;
	FILE *f;

	snprintf(path, sizeof path, "%s/aa_data.fmap", basedir);
	f = fopen(path, "r");
	if (!f)
		return 0;
	while (fscanf(f, "%d %llu", &mid, &msize) == 2)
		if (mid == id) {
			*size = msize;
			fclose(f);
			return 1;
		}
	fclose(f);
	return 0;
}

/* The status a package has from the files of the base folder. */
static void local_status(package_t *p)
{
	char path[4200];
	struct stat st;
	unsigned long long size;

	path_of(path, sizeof path, p->id, "tar");
	if (stat(path, &st) == 0 && map_has(p->id, &size)) {
		p->status = ST_DOWNLOADED;
		p->total = p->received = (unsigned long long)st.st_size;
		p->size_known = 1;
		return;
	}
	path_of(path, sizeof path, p->id, "part");
	if (stat(path, &st) == 0) {
		p->status = ST_PARTIAL;
		p->received = (unsigned long long)st.st_size;
		return;
	}
	p->status = ST_AVAILABLE;
	p->received = 0;
}

/* Loads catalog.txt; known packages keep their runtime state. */
static int load_catalog(void)
{
	char *text = fetch("catalog.txt"), *line, *save = NULL;
	char repo[256], version[256], name[256], full[800];
	int id, i;

	if (!text)
		return RC_CONNECT_FAILED;
	for (line = strtok_r(text, "\n", &save); line; line = strtok_r(NULL, "\n", &save)) {
		if (sscanf(line, "%d %255s %255s %255s", &id, repo, version, name) != 4 || find(id))
			continue;
		packages = realloc(packages, (package_count + 1) * sizeof *packages);
		package_t *p = packages[package_count++] = calloc(1, sizeof *p);
		p->id = id;
		p->repo = strdup(repo);
		p->version = strdup(version);
		snprintf(full, sizeof full, "%s/%s/%s", repo, version, name);
		p->name = strdup(full);
		snprintf(full, sizeof full, "%s/%s", repo, version);
		p->version_path = strdup(full);
		local_status(p);
	}
	free(text);
	for (i = 0; i < package_count; i++)
		if (packages[i]->status != ST_DOWNLOADING && packages[i]->status != ST_CANCELLING && !packages[i]->script_running)
			local_status(packages[i]);
	return RC_OK;
}

int aa3_dcds_init(void *sdk, const char *host, int master_port, const char *user, const char *password,
	const char *ip, int port, int will_upload, const char *dir)
{
	struct sockaddr_in addr;
	DIR *d;
	int rc, one = 1;

	(void)sdk; (void)user; (void)password; (void)ip;
	pthread_mutex_lock(&lock);
	/* Once only: curl_global_init is not safe while other threads use curl. */
	if (!curl_ready)
		curl_ready = curl_global_init(CURL_GLOBAL_DEFAULT) == CURLE_OK;
	snprintf(master, sizeof master, "%s:%d", host ? host : "localhost", master_port);
	slashes(basedir, dir, sizeof basedir);
	d = opendir(basedir);
	if (!d) {
		pthread_mutex_unlock(&lock);
		return RC_OPEN_BASEDIR_FAILURE;
	}
	closedir(d);
	initialized = 1;
	package_count = 0;
	rc = load_catalog();
	if (rc == RC_OK) {
		free(news);
		news = fetch("news.txt");
		if (!news)
			news = strdup("");
	}
	if (rc == RC_OK && will_upload && listen_fd < 0) {
		listen_fd = socket(AF_INET, SOCK_STREAM, 0);
		setsockopt(listen_fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
		memset(&addr, 0, sizeof addr);
		addr.sin_family = AF_INET;
		addr.sin_port = htons((unsigned short)port);
		addr.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
		if (bind(listen_fd, (struct sockaddr *)&addr, sizeof addr) != 0 || listen(listen_fd, 8) != 0) {
			close(listen_fd);
			listen_fd = -1;
			rc = RC_SERVER_START_FAILED;
		}
	}
	pthread_mutex_unlock(&lock);
	return rc;
}

int aa3_dcds_refresh(void *sdk)
{
	int rc;
	(void)sdk;
	pthread_mutex_lock(&lock);
	rc = initialized ? load_catalog() : RC_SDK_NOT_INITIALIZED;
	pthread_mutex_unlock(&lock);
	return rc;
}

int aa3_dcds_free(void *sdk)
{
	int i, busy = 1;
	(void)sdk;
	pthread_mutex_lock(&lock);
	if (!initialized) {
		pthread_mutex_unlock(&lock);
		return RC_SDK_NOT_INITIALIZED;
	}
	for (i = 0; i < package_count; i++)
		if (packages[i]->status == ST_DOWNLOADING)
			packages[i]->command = CMD_PAUSE;
	while (busy) {
		busy = 0;
		for (i = 0; i < package_count; i++)
			busy |= packages[i]->status == ST_DOWNLOADING || packages[i]->status == ST_CANCELLING;
		if (busy) {
			pthread_mutex_unlock(&lock);
			usleep(20000);
			pthread_mutex_lock(&lock);
		}
	}
	if (listen_fd >= 0)
		close(listen_fd);
	listen_fd = -1;
	initialized = 0;
	package_count = 0; /* a running install keeps its package: the entries are not freed */
	pthread_mutex_unlock(&lock);
	return RC_OK;
}

int aa3_dcds_use_only_download_peers(void *sdk, int flag)
{
	(void)sdk;
	if (!initialized)
		return RC_SDK_NOT_INITIALIZED;
	only_download_peers = flag;
	return RC_OK;
}

int aa3_dcds_set_throttling_values(void *sdk, int data_set_flag, int out, int in, int host)
{
	(void)sdk; (void)data_set_flag; (void)host;
	if (!initialized)
		return RC_SDK_NOT_INITIALIZED;
	pthread_mutex_lock(&lock);
	out_threshold = out;
	in_threshold = in;
	pthread_mutex_unlock(&lock);
	return RC_OK;
}

int aa3_dcds_netlog_key_value(void *sdk, const char *event, const char *value)
{
	char path[4200];
	FILE *f;
	(void)sdk;
	if (!initialized)
		return RC_SDK_NOT_INITIALIZED;
	snprintf(path, sizeof path, "%s/netlog.log", basedir);
	f = fopen(path, "a");
	if (!f)
		return RC_FILE_WRITE_ERROR;
	fprintf(f, "%s %s\n", event, value);
	fclose(f);
	return RC_OK;
}

const char *aa3_dcds_get_news(void *sdk, int *size)
{
	(void)sdk;
	*size = news ? (int)strlen(news) : 0;
	return news;
}

static const char *error_texts[] = {
	"OK", "Bad availability entry", "Bad hash for segment", "Bad package id", "Bad read length",
	"Bad server state", "Badly formed response", "Config load error", "Config read error",
	"Connect failed", "Empty read", "File access error", "File I/O error", "File read error",
	"File write error", "Incoming bandwidth exceeded", "Memory failure", "Missing parameter",
	"Message compile failed", "No host picked", "No requests", "No segment picked", "Not found",
	"Cannot open the base folder", "Outgoing bandwidth exceeded", "Segment count error",
	"Segment map error", "Send failed", "Server returned an error", "Server start failed",
	"Server stop failed", "Socket timeout", "Write failed", "Wrong file in response",
	"SDK not initialized", "Install script error", "No install script", "Bad state",
	"Server busy", "Timeout", "Netlog failed"
};

int aa3_dcds_get_error(void *sdk, int code, const char **text, int *length)
{
	(void)sdk;
	if (code > 0 || -code >= (int)(sizeof error_texts / sizeof *error_texts))
		return RC_NOT_FOUND;
	*text = error_texts[-code];
	*length = (int)strlen(*text);
	return RC_OK;
}

/* Per-thread result arrays: the wrapper copies them before its next call on the same thread. */
static __thread const char **names_out;
static __thread int *ids_out;

static int add_unique(const char *s, int n)
{
	int i;
	for (i = 0; i < n; i++)
		if (strcmp(names_out[i], s) == 0)
			return n;
	names_out[n] = s;
	return n + 1;
}

/* Locks the state and sizes the result arrays; on an error the lock is given back. */
static int lock_lists(int *count)
{
	pthread_mutex_lock(&lock);
	*count = 0;
	if (!initialized) {
		pthread_mutex_unlock(&lock);
		return RC_SDK_NOT_INITIALIZED;
	}
	names_out = realloc(names_out, (package_count + 1) * sizeof *names_out);
	ids_out = realloc(ids_out, (package_count + 1) * sizeof *ids_out);
	return RC_OK;
}

/* The repositories (repo NULL), or the REPO/VERSION paths of one repository, each once. */
static int unique_list(const char *repo, int *count, const char ***list)
{
	int i, n = 0, rc = lock_lists(count);
	if (rc != RC_OK)
		return rc;
	for (i = 0; i < package_count; i++)
		if (!repo)
			n = add_unique(packages[i]->repo, n);
		else if (strcmp(packages[i]->repo, repo) == 0)
			n = add_unique(packages[i]->version_path, n);
	pthread_mutex_unlock(&lock);
	*count = n;
	*list = names_out;
	return RC_OK;
}

int aa3_dcds_get_repository_list(void *sdk, int *count, const char ***list)
{
	(void)sdk;
	return unique_list(NULL, count, list);
}

int aa3_dcds_get_repository_version_list(void *sdk, const char *repo, int *count, const char ***list)
{
	int rc = unique_list(repo, count, list);
	(void)sdk;
	return rc == RC_OK && *count == 0 ? RC_NOT_FOUND : rc;
}

int aa3_dcds_get_package_list(void *sdk, const char *repo, const char *version, int *count,
	const char ***names, int **ids)
{
	int i, n = 0, rc = lock_lists(count);
	(void)sdk; (void)repo;
	if (rc != RC_OK)
		return rc;
	for (i = 0; i < package_count; i++)
		if (strcmp(packages[i]->version_path, version) == 0) {
			names_out[n] = packages[i]->name;
			ids_out[n++] = packages[i]->id;
		}
	pthread_mutex_unlock(&lock);
	*count = n;
	*names = names_out;
	*ids = ids_out;
	return RC_OK;
}

int aa3_dcds_package_status(void *sdk, int id, int *status)
{
	package_t *p;
	int rc;
	(void)sdk;
	if ((rc = lock_package(id, &p)) != RC_OK)
		return rc;
	*status = p->status;
	pthread_mutex_unlock(&lock);
	return RC_OK;
}

static void url_of(char *dst, size_t size, package_t *p)
{
	snprintf(dst, size, "http://%s/%s.tar", master, p->name);
}

/* The package's size from a HEAD request, asked once. */
static void learn_size(package_t *p)
{
	char url[1200];
	curl_off_t length = -1;
	CURL *c;

	p->size_known = 1;
	url_of(url, sizeof url, p);
	pthread_mutex_unlock(&lock);
	c = curl_easy_init();
	curl_easy_setopt(c, CURLOPT_URL, url);
	curl_easy_setopt(c, CURLOPT_NOBODY, 1L);
	curl_easy_setopt(c, CURLOPT_NOPROXY, "*");
	curl_easy_setopt(c, CURLOPT_CONNECTTIMEOUT, 5L);
	if (curl_easy_perform(c) == CURLE_OK)
		curl_easy_getinfo(c, CURLINFO_CONTENT_LENGTH_DOWNLOAD_T, &length);
	curl_easy_cleanup(c);
	pthread_mutex_lock(&lock);
	if (length > 0 && p->total == 0)
		p->total = (unsigned long long)length;
}

int aa3_dcds_get_download_progress(void *sdk, int id, unsigned long long *total, unsigned long long *received,
	unsigned long long *uploaded, int *remaining, int *elapsed, int *bps_total_up, int *bps_recent_up,
	int *bps_total_down, int *bps_recent_down, int *percent)
{
	package_t *p;
	int rc;
	double t = now();
	(void)sdk;
	if ((rc = lock_package(id, &p)) != RC_OK)
		return rc;
	if (!p->size_known)
		learn_size(p);
	*total = p->total;
	*received = p->received;
	*uploaded = 0;
	*bps_total_up = *bps_recent_up = 0;
	if (p->status == ST_DOWNLOADING) {
		*elapsed = (int)(t - p->started);
		*bps_total_down = p->bps_total;
		*bps_recent_down = p->bps_recent;
		*remaining = p->bps_recent > 0 ? (int)((p->total - p->received) / p->bps_recent) : -1;
	} else {
		*elapsed = *bps_total_down = *bps_recent_down = *remaining = 0;
	}
	*percent = p->total ? (int)(p->received * 100 / p->total) : 0;
	pthread_mutex_unlock(&lock);
	return RC_OK;
}

typedef struct { package_t *p; double tokens, last; } transfer_t;

/* Writes a chunk to the partial file, throttled to the current incoming threshold. */
static size_t to_part(char *data, size_t size, size_t n, void *user)
{
	transfer_t *tr = user;
	FILE *f;
	char path[4200];
	double t, wait;
	int rate;

	pthread_mutex_lock(&lock);
	if (tr->p->command != CMD_NONE) {
		pthread_mutex_unlock(&lock);
		return 0;
	}
	rate = in_threshold;
	path_of(path, sizeof path, tr->p->id, "part");
	pthread_mutex_unlock(&lock);
	f = fopen(path, "ab");
	if (!f || fwrite(data, size, n, f) != n) {
		if (f)
			fclose(f);
		return 0;
	}
	fclose(f);
	t = now();
	pthread_mutex_lock(&lock);
	tr->p->received += size * n;
	tr->p->recent_bytes += size * n;
	if (t - tr->p->recent_start >= 1.0) {
		tr->p->bps_recent = (int)(tr->p->recent_bytes / (t - tr->p->recent_start));
		tr->p->recent_start = t;
		tr->p->recent_bytes = 0;
	}
	if (t > tr->p->started)
		tr->p->bps_total = (int)((tr->p->received - tr->p->session_start_bytes) / (t - tr->p->started));
	pthread_mutex_unlock(&lock);
	if (rate > 0) {
		tr->tokens += (t - tr->last) * rate;
		if (tr->tokens > rate)
			tr->tokens = rate;
		tr->last = t;
		tr->tokens -= (double)(size * n);
		if (tr->tokens < 0) {
			wait = -tr->tokens / rate;
			usleep((useconds_t)(wait * 1e6));
			tr->last += wait;
			tr->tokens = 0;
		}
	}
	return size * n;
}

static void *download_thread(void *arg)
{
	package_t *p = arg;
	transfer_t tr = { p, 0, 0 };
	char url[1200], part[4200], tar[4200], map[4200];
	curl_off_t length = -1;
	long code = 0;
	CURLcode res;
	CURL *c = curl_easy_init();
	FILE *f;
	int command;

	pthread_mutex_lock(&lock);
	url_of(url, sizeof url, p);
	path_of(part, sizeof part, p->id, "part");
	path_of(tar, sizeof tar, p->id, "tar");
	snprintf(map, sizeof map, "%s/aa_data.fmap", basedir);
	pthread_mutex_unlock(&lock);
	tr.last = now();
	curl_easy_setopt(c, CURLOPT_URL, url);
	curl_easy_setopt(c, CURLOPT_NOPROXY, "*");
	curl_easy_setopt(c, CURLOPT_CONNECTTIMEOUT, 5L);
	curl_easy_setopt(c, CURLOPT_BUFFERSIZE, 4096L);
	curl_easy_setopt(c, CURLOPT_RESUME_FROM_LARGE, (curl_off_t)p->received);
	curl_easy_setopt(c, CURLOPT_WRITEFUNCTION, to_part);
	curl_easy_setopt(c, CURLOPT_WRITEDATA, &tr);
	res = curl_easy_perform(c);
	if (res == CURLE_RANGE_ERROR) {
		/* The server can't continue a partial file: the package is fetched anew. */
		truncate(part, 0);
		pthread_mutex_lock(&lock);
		p->received = p->session_start_bytes = 0;
		pthread_mutex_unlock(&lock);
		curl_easy_setopt(c, CURLOPT_RESUME_FROM_LARGE, (curl_off_t)0);
		res = curl_easy_perform(c);
	}
	curl_easy_getinfo(c, CURLINFO_RESPONSE_CODE, &code);
	curl_easy_getinfo(c, CURLINFO_CONTENT_LENGTH_DOWNLOAD_T, &length);
	curl_easy_cleanup(c);

	pthread_mutex_lock(&lock);
	command = p->command;
	p->command = CMD_NONE;
	p->bps_recent = p->bps_total = 0;
	if (command == CMD_STOP) {
		unlink(part);
		p->received = 0;
		p->status = ST_AVAILABLE;
	} else if (res == CURLE_OK && (code == 200 || code == 206)) {
		rename(part, tar);
		p->total = p->received;
		f = fopen(map, "a");
		if (f) {
			fprintf(f, "%d %llu\n", p->id, p->received);
			fclose(f);
		}
		p->status = ST_DOWNLOADED;
	} else {
		p->status = p->received ? ST_PARTIAL : ST_AVAILABLE;
	}
	pthread_mutex_unlock(&lock);
	return NULL;
}

int aa3_dcds_download_package(void *sdk, int id)
{
	package_t *p;
	int rc;
	pthread_t thread;
	(void)sdk;
	if ((rc = lock_package(id, &p)) != RC_OK)
		return rc;
	if (p->status != ST_AVAILABLE && p->status != ST_PARTIAL) {
		pthread_mutex_unlock(&lock);
		return RC_BAD_STATE;
	}
	p->status = ST_DOWNLOADING;
	p->command = CMD_NONE;
	p->started = p->recent_start = now();
	p->session_start_bytes = p->received;
	p->recent_bytes = 0;
	pthread_create(&thread, NULL, download_thread, p);
	pthread_detach(thread);
	pthread_mutex_unlock(&lock);
	return RC_OK;
}

/* Asks a running download to pause or stop and waits until its thread has done so. */
static int end_download(int id, int command)
{
	package_t *p;
	int rc;
	char part[4200];
	if ((rc = lock_package(id, &p)) != RC_OK)
		return rc;
	if (p->status == ST_DOWNLOADING) {
		p->command = command;
		if (command == CMD_STOP)
			p->status = ST_CANCELLING;
		while (p->status == ST_DOWNLOADING || p->status == ST_CANCELLING) {
			pthread_mutex_unlock(&lock);
			usleep(20000);
			pthread_mutex_lock(&lock);
		}
	} else if (command == CMD_STOP && p->status == ST_PARTIAL) {
		path_of(part, sizeof part, p->id, "part");
		unlink(part);
		p->received = 0;
		p->status = ST_AVAILABLE;
	} else if (command == CMD_PAUSE) {
		pthread_mutex_unlock(&lock);
		return RC_BAD_STATE;
	}
	pthread_mutex_unlock(&lock);
	return RC_OK;
}

int aa3_dcds_pause_download(void *sdk, int id)
{
	(void)sdk;
	return end_download(id, CMD_PAUSE);
}

int aa3_dcds_stop_download(void *sdk, int id)
{
	(void)sdk;
	return end_download(id, CMD_STOP);
}

static void remove_map_line(int id)
{
	char path[4200], tmp[4300];
	int mid;
	unsigned long long size;
	FILE *in, *out;

	snprintf(path, sizeof path, "%s/aa_data.fmap", basedir);
	snprintf(tmp, sizeof tmp, "%s.tmp", path);
	in = fopen(path, "r");
	if (!in)
		return;
	out = fopen(tmp, "w");
	while (fscanf(in, "%d %llu", &mid, &size) == 2)
		if (mid != id)
			fprintf(out, "%d %llu\n", mid, size);
	fclose(in);
	fclose(out);
	rename(tmp, path);
}

int aa3_dcds_delete_package(void *sdk, int id)
{
	package_t *p;
	int rc;
	char path[4200];
	(void)sdk;
	if ((rc = lock_package(id, &p)) != RC_OK)
		return rc;
	if (p->status == ST_DOWNLOADING || p->script_running) {
		pthread_mutex_unlock(&lock);
		return RC_BAD_STATE;
	}
	path_of(path, sizeof path, id, "tar");
	unlink(path);
	path_of(path, sizeof path, id, "part");
	unlink(path);
	remove_map_line(id);
	p->received = 0;
	p->status = ST_AVAILABLE;
	pthread_mutex_unlock(&lock);
	return RC_OK;
}

typedef struct { package_t *p; char location[4096]; int install; } script_t;

/* Runs tar with the given arguments; calls line() for each line it prints. Returns its exit code. */
static int run_tar(char *const argv[], void (*line)(script_t *, const char *), script_t *s)
{
	int fds[2], status;
	char buf[4096];
	FILE *out;
	pid_t pid;

	if (pipe(fds) != 0)
		return -1;
	pid = fork();
	if (pid == 0) {
		dup2(fds[1], 1);
		close(fds[0]);
		close(fds[1]);
		execvp("tar", argv);
		_exit(127);
	}
	close(fds[1]);
	out = fdopen(fds[0], "r");
	while (fgets(buf, sizeof buf, out)) {
		buf[strcspn(buf, "\n")] = 0;
		line(s, buf);
	}
	fclose(out);
	waitpid(pid, &status, 0);
	return WIFEXITED(status) ? WEXITSTATUS(status) : -1;
}

static FILE *list_out;
static int list_count, list_done, list_total;

static void count_line(script_t *s, const char *name)
{
	(void)s;
	if (name[0] && name[strlen(name) - 1] != '/') {
		list_count++;
		if (list_out)
			fprintf(list_out, "%s\n", name);
	}
}

static void extract_line(script_t *s, const char *name)
{
	if (!name[0] || name[strlen(name) - 1] == '/')
		return;
	pthread_mutex_lock(&lock);
	list_done++;
	snprintf(s->p->op, sizeof s->p->op, "Installing %s", name);
	s->p->percent = list_total ? list_done * 99 / list_total : 99;
	pthread_mutex_unlock(&lock);
}

/* Starts LOCATION/REPOSITORY.VERSION.PACKAGE, an update's installer, when the package holds one. */
static void start_package_program(script_t *s)
{
	char path[4600];
	const char *package = strrchr(s->p->name, '/') + 1;
	snprintf(path, sizeof path, "%s/%s.%s.%s", s->location, s->p->repo, s->p->version, package);
	if (access(path, X_OK) != 0)
		return;
	if (fork() == 0) {
		setsid();
		if (fork() == 0) {
			chdir(s->location);
			execl(path, path, (char *)NULL);
		}
		_exit(0);
	}
	wait(NULL);
}

static pthread_mutex_t script_lock = PTHREAD_MUTEX_INITIALIZER;

static void *script_thread(void *arg)
{
	script_t *s = arg;
	char tar[4200], files[4200], line[4096], path[8400];
	char *list_argv[] = { "tar", "-tf", tar, NULL };
	char *extract_argv[] = { "tar", "-xvf", tar, "-C", s->location, NULL };
	int rc = 0, n = 0, i = 0;
	FILE *f;
	char **names = NULL;

	pthread_mutex_lock(&script_lock);
	pthread_mutex_lock(&lock);
	path_of(tar, sizeof tar, s->p->id, "tar");
	path_of(files, sizeof files, s->p->id, "files");
	pthread_mutex_unlock(&lock);
	if (s->install) {
		list_out = fopen(files, "w");
		list_count = list_done = 0;
		rc = run_tar(list_argv, count_line, s);
		if (list_out)
			fclose(list_out);
		list_out = NULL;
		list_total = list_count;
		for (i = 1; s->location[i]; i++)
			if (s->location[i] == '/') {
				s->location[i] = 0;
				mkdir(s->location, 0755);
				s->location[i] = '/';
			}
		mkdir(s->location, 0755);
		if (rc == 0)
			rc = run_tar(extract_argv, extract_line, s);
		if (rc == 0)
			start_package_program(s);
	} else {
		f = fopen(files, "r");
		while (f && fgets(line, sizeof line, f)) {
			line[strcspn(line, "\n")] = 0;
			names = realloc(names, (n + 1) * sizeof *names);
			names[n++] = strdup(line);
		}
		if (f)
			fclose(f);
		for (i = 0; i < n; i++) {
			snprintf(path, sizeof path, "%s/%s", s->location, names[i]);
			unlink(path);
			pthread_mutex_lock(&lock);
			snprintf(s->p->op, sizeof s->p->op, "Removing %s", names[i]);
			s->p->percent = (i + 1) * 99 / n;
			pthread_mutex_unlock(&lock);
		}
		for (i = n - 1; i >= 0; i--) {
			char *slash;
			while ((slash = strrchr(names[i], '/')) != NULL) {
				*slash = 0;
				snprintf(path, sizeof path, "%s/%s", s->location, names[i]);
				rmdir(path);
			}
			free(names[i]);
		}
		free(names);
		unlink(files);
	}
	pthread_mutex_unlock(&script_lock);
	pthread_mutex_lock(&lock);
	s->p->error = rc != 0;
	s->p->percent = rc == 0 ? 100 : s->p->percent;
	snprintf(s->p->op, sizeof s->p->op, rc == 0 ? "Done" : "Failed");
	s->p->script_running = 0;
	pthread_mutex_unlock(&lock);
	free(s);
	return NULL;
}

static int start_script(int id, const char *location, int install)
{
	package_t *p;
	int rc;
	script_t *s;
	pthread_t thread;
	char files[4200];
	size_t len;

	if ((rc = lock_package(id, &p)) != RC_OK)
		return rc;
	path_of(files, sizeof files, id, "files");
	if (p->script_running || (install && p->status != ST_DOWNLOADED) || (!install && access(files, R_OK) != 0)) {
		pthread_mutex_unlock(&lock);
		return install ? RC_BAD_STATE : RC_NOT_FOUND;
	}
	s = calloc(1, sizeof *s);
	s->p = p;
	s->install = install;
	slashes(s->location, location ? location : basedir, sizeof s->location);
	len = strlen(s->location);
	while (len > 1 && s->location[len - 1] == '/')
		s->location[--len] = 0;
	p->script_running = 1;
	p->percent = p->error = 0;
	snprintf(p->op, sizeof p->op, install ? "Installing" : "Removing");
	pthread_create(&thread, NULL, script_thread, s);
	pthread_detach(thread);
	pthread_mutex_unlock(&lock);
	return RC_OK;
}

int aa3_dcds_install_downloaded_package(void *sdk, int id, const char *location, const char *desktop)
{
	(void)sdk; (void)desktop;
	return start_script(id, location, 1);
}

int aa3_dcds_uninstall_downloaded_package(void *sdk, int id, const char *location, const char *desktop)
{
	(void)sdk; (void)desktop;
	return start_script(id, location, 0);
}

int aa3_dcds_get_script_progress(void *sdk, int id, const char **op, int *percent, int *error)
{
	package_t *p;
	int rc;
	(void)sdk;
	if ((rc = lock_package(id, &p)) != RC_OK)
		return rc;
	*op = p->op;
	*percent = p->percent;
	*error = p->error;
	pthread_mutex_unlock(&lock);
	return p->error ? RC_SCRIPT_ERROR : RC_OK;
}

/* Cache map restore: drops lines whose archive is missing or of another size. */
typedef struct { int id; unsigned long long size; } map_line_t;
static map_line_t *restore_lines;
static int restore_count;

static int read_map(const char *dir, char *path, size_t size)
{
	char clean[4096];
	map_line_t line;
	FILE *f;

	slashes(clean, dir, sizeof clean);
	snprintf(path, size, "%s/aa_data.fmap", clean);
	f = fopen(path, "r");
	if (!f)
		return RC_FILE_ACCESS_ERROR;
	restore_count = 0;
	while (fscanf(f, "%d %llu", &line.id, &line.size) == 2) {
		restore_lines = realloc(restore_lines, (restore_count + 1) * sizeof *restore_lines);
		restore_lines[restore_count++] = line;
	}
	fclose(f);
	return RC_OK;
}

static int write_map(const char *path)
{
	int i;
	FILE *f = fopen(path, "w");
	if (!f)
		return RC_FILE_WRITE_ERROR;
	for (i = 0; i < restore_count; i++)
		fprintf(f, "%d %llu\n", restore_lines[i].id, restore_lines[i].size);
	fclose(f);
	return RC_OK;
}

int aa3_dcds_restore_fmap(const char *dir)
{
	char path[4200], tar[4300], *slash;
	struct stat st;
	int i, kept = 0, rc = read_map(dir, path, sizeof path);

	if (rc != RC_OK)
		return rc;
	for (i = 0; i < restore_count; i++) {
		snprintf(tar, sizeof tar, "%s", path);
		slash = strrchr(tar, '/');
		snprintf(slash + 1, sizeof tar - (size_t)(slash + 1 - tar), "%d.tar", restore_lines[i].id);
		if (stat(tar, &st) == 0 && (unsigned long long)st.st_size == restore_lines[i].size)
			restore_lines[kept++] = restore_lines[i];
	}
	restore_count = kept;
	return write_map(path);
}

static int by_id(const void *a, const void *b)
{
	const map_line_t *x = a, *y = b;
	return x->id != y->id ? (x->id < y->id ? -1 : 1) : (x->size < y->size ? -1 : x->size > y->size);
}

int aa3_dcds_defrag_fmap(const char *dir)
{
	char path[4200];
	int i, kept = 0, rc = read_map(dir, path, sizeof path);

	if (rc != RC_OK)
		return rc;
	qsort(restore_lines, (size_t)restore_count, sizeof *restore_lines, by_id);
	for (i = 0; i < restore_count; i++)
		if (kept == 0 || restore_lines[kept - 1].id != restore_lines[i].id)
			restore_lines[kept++] = restore_lines[i];
	restore_count = kept;
	return write_map(path);
}

int aa3_dcds_free_restore(void)
{
	free(restore_lines);
	restore_lines = NULL;
	restore_count = 0;
	return RC_OK;
}
