/* Stand-in for the User32.dll calls of the Player (the clipboard viewer chain), which Mono
   does not have: there is no chain to join, so nothing is passed on. Built as libUser32.so. */
int SetClipboardViewer(int hWndNewViewer) { return 0; }
int ChangeClipboardChain(void *hWndRemove, void *hWndNewNext) { return 1; }
int SendMessage(void *hWnd, int wMsg, void *wParam, void *lParam) { return 0; }
int SendMessageW(void *hWnd, int wMsg, void *wParam, void *lParam) { return 0; }
