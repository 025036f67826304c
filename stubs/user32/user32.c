/*
 * Stand-in for the two user32.dll functions that MainForm imports, for running under Mono,
 * which has no user32.dll. Built by the program's build into libuser32.dll.so beside the .exe,
 * which Mono loads for "user32.dll". Each function hands on to Mono's own Windows Forms
 * driver (System.Windows.Forms.XplatUI), found through Mono's embedding API; the mono binary
 * that loads this file exports those functions, so it is not linked against libmono.
 */
#include <stdint.h>
#include <mono/metadata/appdomain.h>
#include <mono/metadata/debug-helpers.h>
#include <mono/metadata/image.h>
#include <mono/metadata/object.h>

static MonoMethod *find_method(const char *description) {
	MonoImage *image = mono_image_loaded("System.Windows.Forms");
	MonoMethodDesc *desc;
	MonoMethod *method;
	if (image == NULL)
		return NULL;
	desc = mono_method_desc_new(description, 1);
	method = mono_method_desc_search_in_image(desc, image);
	mono_method_desc_free(desc);
	return method;
}

/* Queues the message for the window; WndProc receives it on the window's own thread. */
int PostMessage(void *hwnd, int msg, int wparam, int lparam) {
	static MonoMethod *post;
	intptr_t w = wparam, l = lparam;
	void *args[4] = { &hwnd, &msg, &w, &l };
	MonoObject *exc = NULL;
	MonoObject *result;
	if (post == NULL)
		post = find_method("System.Windows.Forms.XplatUI:PostMessage(intptr,System.Windows.Forms.Msg,intptr,intptr)");
	if (post == NULL)
		return 0;
	result = mono_runtime_invoke(post, NULL, args, &exc);
	return exc == NULL && *(MonoBoolean *) mono_object_unbox(result);
}

/* Sounds the alert of the given MB_ type: MB_OK (0) and the MB_ICON values up to 0x40. */
int MessageBeep(unsigned int type) {
	static MonoMethod *alert;
	int alert_type = (type <= 0x40) ? (int) (type >> 4) + 1 : 1;
	void *args[1] = { &alert_type };
	MonoObject *exc = NULL;
	if (alert == NULL)
		alert = find_method("System.Windows.Forms.XplatUI:AudibleAlert(System.Windows.Forms.AlertType)");
	if (alert == NULL)
		return 0;
	mono_runtime_invoke(alert, NULL, args, &exc);
	return exc == NULL;
}
