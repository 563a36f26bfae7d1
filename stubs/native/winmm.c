/* Stand-in for Windows' winmm.dll under Mono: PlaySound plays nothing and reports success.
   Built into libwinmm.so beside the programs. */
int PlaySound(const void *sound, void *module, unsigned int flags)
{
    (void)sound;
    (void)module;
    (void)flags;
    return 1;
}
