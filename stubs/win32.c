/* Stands in for the Windows functions the designer program calls: Kernel32's named file mappings
   (DesignerSharedMemory, the hosted mode) on POSIX shared memory, and USER32's BringWindowToTop.
   Mono maps the DLL names to this library with the dllmap entries of src/App.config; the
   project builds it with gcc next to the program.
   A mapping is the shared memory object "/<name>"; a handle is its open descriptor plus one, and
   holds a shared lock on it. As on Windows, a mapping no handle holds any more (all closed, or
   their processes gone) no longer exists: the next open finds it absent, the next create starts
   it anew. */
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <sys/file.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <unistd.h>

#define MAX_VIEWS 64

static struct { void *address; size_t length; } views[MAX_VIEWS];
static pthread_mutex_t views_lock = PTHREAD_MUTEX_INITIALIZER;

static intptr_t open_mapping(const uint16_t *name, int create, uint32_t size)
{
	char path[256] = "/";
	size_t i;
	for (i = 0; name[i] && i < sizeof path - 2; i++)
		path[i + 1] = name[i] == '/' ? '_' : (char) name[i];
	path[i + 1] = 0;
	int fd = shm_open(path, O_RDWR | (create ? O_CREAT : 0), 0600);
	if (fd < 0)
		return 0;
	if (flock(fd, LOCK_EX | LOCK_NB) == 0)
	{
		/* no handle holds it: a new or an abandoned mapping */
		if (!create)
		{
			shm_unlink(path);
			close(fd);
			return 0;
		}
		if (ftruncate(fd, 0) != 0)
			return close(fd), 0;
	}
	struct stat st;
	if (fstat(fd, &st) != 0 || (st.st_size < size && ftruncate(fd, size) != 0))
		return close(fd), 0;
	flock(fd, LOCK_SH);
	return fd + 1;
}

intptr_t CreateFileMappingW(uint32_t file, uint32_t attributes, uint32_t protect, uint32_t sizeHigh, uint32_t sizeLow, const uint16_t *name)
{
	return open_mapping(name, 1, sizeLow);
}

intptr_t OpenFileMappingW(uint32_t access, int32_t inherit, const uint16_t *name)
{
	return open_mapping(name, 0, 0);
}

void *MapViewOfFile(intptr_t mapping, uint32_t access, uint32_t offsetHigh, uint32_t offsetLow, uint32_t length)
{
	struct stat st;
	int fd = (int) mapping - 1;
	off_t offset = ((off_t) offsetHigh << 32) | offsetLow;
	if (mapping <= 0 || fstat(fd, &st) != 0 || st.st_size <= offset)
		return 0;
	size_t n = length ? length : (size_t) (st.st_size - offset);
	void *p = mmap(0, n, PROT_READ | PROT_WRITE, MAP_SHARED, fd, offset);
	if (p == MAP_FAILED)
		return 0;
	pthread_mutex_lock(&views_lock);
	for (int i = 0; i < MAX_VIEWS; i++)
		if (!views[i].address)
		{
			views[i].address = p;
			views[i].length = n;
			break;
		}
	pthread_mutex_unlock(&views_lock);
	return p;
}

int32_t UnmapViewOfFile(void *address)
{
	int32_t done = 0;
	pthread_mutex_lock(&views_lock);
	for (int i = 0; i < MAX_VIEWS; i++)
		if (address && views[i].address == address)
		{
			done = munmap(address, views[i].length) == 0;
			views[i].address = 0;
			break;
		}
	pthread_mutex_unlock(&views_lock);
	return done;
}

int32_t CloseHandle(intptr_t handle)
{
	return handle > 0 && close((int) handle - 1) == 0;
}

uint16_t *lstrcpynW(uint16_t *to, const uint16_t *from, int32_t max)
{
	int32_t i;
	for (i = 0; i < max - 1 && from[i]; i++)
		to[i] = from[i];
	if (max > 0)
		to[i] = 0;
	return to;
}

/* Mono's Process.MainWindowHandle, the one window handed in, is always zero: there is no window to
   raise, and Windows answers a null handle with 0 as well. */
int32_t BringWindowToTop(void *window)
{
	return 0;
}
