/*
 * Stand-in for the Windows functions that DsPlayer imports from kernel32.dll and user32.dll.
 * The build compiles it into libkernel32.so and copies that to libuser32.so, both beside
 * DsPlayer.dll, where Mono looks first for those two DLLs.
 *
 * QueryPerformanceCounter/QueryPerformanceFrequency: the monotonic clock, counted in nanoseconds.
 * SendMessage/SendMessageA: the message goes at once to the window's WndProc, through the
 * internal XplatUI.SendMessage of Mono's own System.Windows.Forms, reached with Mono's embedding
 * API in the running process.
 */
#include <stdint.h>
#include <time.h>
#include <mono/metadata/class.h>
#include <mono/metadata/image.h>
#include <mono/metadata/object.h>

int QueryPerformanceCounter(int64_t *count)
{
	struct timespec ts;
	if (clock_gettime(CLOCK_MONOTONIC, &ts) != 0)
		return 0;
	*count = (int64_t)ts.tv_sec * 1000000000 + ts.tv_nsec;
	return 1;
}

int QueryPerformanceFrequency(int64_t *frequency)
{
	*frequency = 1000000000;
	return 1;
}

/* XplatUI.SendMessage(IntPtr hWnd, Msg message, IntPtr wParam, IntPtr lParam) */
static MonoMethod *xplatui_send;

int SendMessage(int hwnd, int msg, int wparam, int lparam)
{
	if (xplatui_send == NULL)
	{
		MonoImage *image = mono_image_loaded("System.Windows.Forms");
		MonoClass *xplatui = (image == NULL) ? NULL : mono_class_from_name(image, "System.Windows.Forms", "XplatUI");
		if (xplatui == NULL)
			return 0;
		xplatui_send = mono_class_get_method_from_name(xplatui, "SendMessage", 4);
		if (xplatui_send == NULL)
			return 0;
	}

	intptr_t handle = (uint32_t)hwnd;
	intptr_t w = wparam;
	intptr_t l = lparam;
	void *args[4] = { &handle, &msg, &w, &l };
	MonoObject *exc = NULL;
	MonoObject *result = mono_runtime_invoke(xplatui_send, NULL, args, &exc);
	if (exc != NULL || result == NULL)
		return 0;
	return (int)*(intptr_t *)mono_object_unbox(result);
}

int SendMessageA(int hwnd, int msg, int wparam, int lparam)
{
	return SendMessage(hwnd, msg, wparam, lparam);
}
