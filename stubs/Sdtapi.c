/* Stand-in for the ID card reader's SDK, Sdtapi.dll: the card on the reader is the text file that the
   environment variable SDTAPI_CARD names, ten lines: name, gender, nation, birth date, ID number, address,
   issuing agency, valid from, valid to, then the path of the card's photo (a BMP file). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static FILE *open_card(void)
{
    const char *path = getenv("SDTAPI_CARD");
    return path ? fopen(path, "r") : NULL;
}

int InitComm(int port)
{
    return port == 1001; /* the USB reader */
}

int Authenticate(void)
{
    FILE *card = open_card();
    if (!card)
        return 0;
    fclose(card);
    return 1;
}

/* Buffer sizes are ReadCard's StringBuilder capacities + 1 for the NUL, as Mono hands them over. */
int ReadBaseInfos(char *name, char *gender, char *folk, char *birthday, char *code,
                  char *address, char *agency, char *expire_start, char *expire_end)
{
    char *fields[] = { name, gender, folk, birthday, code, address, agency, expire_start, expire_end };
    const size_t sizes[] = { 32, 4, 11, 10, 20, 72, 32, 10, 10 };
    char line[1024];
    FILE *card = open_card(), *photo, *copy;
    size_t n;
    int i;

    if (!card)
        return 0;
    for (i = 0; i < 10 && fgets(line, sizeof line, card); i++) {
        line[strcspn(line, "\r\n")] = '\0';
        if (i < 9)
            snprintf(fields[i], sizes[i], "%s", line);
    }
    fclose(card);
    if (i < 10 || !(photo = fopen(line, "rb")))
        return 0;
    /* the SDK writes the card's photo to photo.bmp in the current directory */
    if (!(copy = fopen("photo.bmp", "wb"))) {
        fclose(photo);
        return 0;
    }
    while ((n = fread(line, 1, sizeof line, photo)) > 0)
        fwrite(line, 1, n, copy);
    fclose(photo);
    fclose(copy);
    return 1;
}

int CloseComm(void)
{
    return 1;
}
