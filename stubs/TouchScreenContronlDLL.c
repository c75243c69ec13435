/* Plain stand-in for the touch screen driver's TouchScreenContronlDLL.dll: keeps an on/off state
   for the life of the process, starting on, in place of the device. */
static int touch_screen_on = 1;

/* 2 while the touch screen is on, 1 while it is off. */
int GetTouchStatus(void)
{
    return touch_screen_on ? 2 : 1;
}

/* 1 turns the touch screen on, 0 turns it off; answers 0. */
int TouchScreenContronl(int ops)
{
    touch_screen_on = ops == 1;
    return 0;
}
